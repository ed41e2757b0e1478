/*
 * Serves as a dictionary key built from a connection's user name and client key. Equality and
 * hashing use only those two strings, so connections that differ only in URL, password or proxy
 * settings compare equal.
 */
namespace Evmeto.Cherwell.Library.Domain
{
    public class ConnectionId
    {
        private readonly string _userName;
        private readonly string _clientKey;

        /// <summary>
        /// A null connection throws NullReferenceException here; the strings are read once, so
        /// later edits to the connection do not change this key.
        /// </summary>
        public ConnectionId(ConnectionProperties connection)
        {
            _userName = connection.Username;
            _clientKey = connection.ClientKey;
        }

        protected bool Equals(ConnectionId other)
        {
            return _userName == other._userName && _clientKey == other._clientKey;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so an instance of a subclass never equals a
            // plain ConnectionId.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ConnectionId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines both hashes by multiplying by 397 and XOR-ing; unchecked lets the
                // multiplication wrap on overflow, and a null field contributes 0.
                return ((_userName != null ? _userName.GetHashCode() : 0) * 397) ^ (_clientKey != null ? _clientKey.GetHashCode() : 0);
            }
        }
    }
}
