# Update applier of Xadrez Acessivel (Windows only). Updater.StartInstaller copies this script
# next to the downloaded installer and starts it with -Request pedido.json. It waits for the game
# to exit, checks the installer's size and SHA-256 against the request again, runs the Inno Setup
# installer silently into the same folder and scope, and starts the game again.
# Kept ASCII: Windows PowerShell 5.1 reads a script without a byte order mark as ANSI.
param([Parameter(Mandatory = $true)][string]$Request)
$ErrorActionPreference = 'Stop'
# Request fields: process, target, setup, app, portable, scope, size, hash, version.
$r = Get-Content -LiteralPath $Request -Raw -Encoding UTF8 | ConvertFrom-Json
# An already finished process makes Wait-Process report an error, which is not a failure here.
Wait-Process -Id $r.process -ErrorAction SilentlyContinue
# The file may have been replaced while the game was closing, so it is checked again and refused
# with exit code 2 when it differs; -ne compares the hex strings ignoring case.
$size = (Get-Item -LiteralPath $r.setup).Length
$hash = (Get-FileHash -LiteralPath $r.setup -Algorithm SHA256).Hash
if ($size -ne [long]$r.size -or $hash -ne $r.hash) { exit 2 }
# Inno Setup switches. A portable copy gets only /DIR, as Inno Setup has no portable switch.
$arguments = @('/VERYSILENT', '/SUPPRESSMSGBOXES', '/NORESTART', "/DIR=`"$($r.target)`"")
switch ($r.scope) { 'user' { $arguments += '/CURRENTUSER' } 'machine' { $arguments += '/ALLUSERS' } }
$setup = Start-Process -FilePath $r.setup -ArgumentList $arguments -Wait -PassThru
# The game is started again even when the installer failed, so the previous version reopens.
Start-Process -FilePath $r.app
exit $setup.ExitCode
