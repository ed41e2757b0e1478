# Does the integration host's part for the Get, New and Set Record activities, against the Cherwell
# stand-in: designs each activity with no record type, then with one chosen, prints the design, and
# prints the command line that its finalizer writes. Start the stand-in first (see README.md).
param([string]$WebServiceUrl = 'http://127.0.0.1:5080/')

$bin = Join-Path $PSScriptRoot '../Evmeto.Cherwell/bin/Debug/net10.0'
Import-Module (Join-Path $bin 'Evmeto.Cherwell.dll')
Add-Type -Path (Join-Path $bin 'Evmeto.Cherwell.Library.dll'), (Join-Path $bin 'Evmeto.IntegrationModule.Discovery.dll')

$connection = [Evmeto.Cherwell.Library.Domain.ConnectionProperties]@{
    WebServiceUrl = $WebServiceUrl; ClientKey = '7d1c2e55-3b1f-4c8e-9a0d-6f5b2c1e8a34'
    Username = 'CSDAdmin'; Password = 'CSDAdmin1!'; TargetVersion = '10'
}
$client = [Evmeto.Cherwell.Library.Domain.CherwellClient]::new($connection)

function Show-Activity($name, $designer, $finalizer, $cmdlet, $recordType, [scriptblock]$set) {
    Write-Host "=== $name" -ForegroundColor Cyan
    foreach ($chosen in $null, $recordType) {
        $design = [Evmeto.IntegrationModule.Discovery.DesignContext]::new()
        if ($chosen) { $design.Properties['Record Type'] = $chosen }
        $designer.DesignActivity($design)
        Write-Host "--- Design with Record Type '$chosen'"
        $design.Discoveries | Format-Table Name, Value, @{ n = 'Values'; e = { $_.Values -join ', ' } } -Wrap | Out-String -Width 160
        if ($design.Parameters) { $design.Parameters | Format-Table Name, DataType, Mandatory | Out-String -Width 160 }
        if ($design.Filters) {
            $design.Filters | Format-Table Name, DisplayName, DataType, Operators, @{ n = 'Values'; e = { $_.Values -join ', ' } } -Wrap | Out-String -Width 160
        }
        if ($design.Outputs) { $design.Outputs | Format-Table Name, DisplayName, DataType | Out-String -Width 160 }
        if ($design.OutputTypes) { 'Output type: ' + ($design.OutputTypes -join ', ') }
    }
    $final = [Evmeto.IntegrationModule.Discovery.FinalizeContext]::new($cmdlet)
    $final.Properties['Record Type'] = $recordType
    & $set $final
    $finalizer.FinalizeActivity($final)
    Write-Host "--- Command line"
    $final.CommandLine
    ''
}

Show-Activity 'Get Record' ([Evmeto.Cherwell.Discovery.GetRecordDesigner]::new($client)) ([Evmeto.Cherwell.Discovery.GetRecordFinalizer]::new($client)) `
    'Get-CherwellRecord' 'Incident' { param($f) $f.SetFilter('Status', 'EqualTo', 'New'); $f.SetFilter('Priority', 'GreaterThan', 1) }
Show-Activity 'New Record' ([Evmeto.Cherwell.Discovery.NewRecordDesigner]::new($client)) ([Evmeto.Cherwell.Discovery.NewRecordFinalizer]::new($client)) `
    'New-CherwellRecord' 'Task' { param($f) $f.Parameters['Title'] = 'Wrap gifts'; $f.Parameters['DueDate'] = [datetime]'2026-12-24T15:00:00' }
Show-Activity 'Set Record' ([Evmeto.Cherwell.Discovery.SetRecordDesigner]::new($client)) ([Evmeto.Cherwell.Discovery.SetRecordFinalizer]::new($client)) `
    'Set-CherwellRecord' 'Task' { param($f) $f.Parameters['Done'] = $true }
