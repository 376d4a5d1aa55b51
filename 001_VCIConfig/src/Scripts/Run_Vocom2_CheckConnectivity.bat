@echo off
rem Connectivity check, run by the connectivity check page of the configurator (cmd /K "this file" EXIT).
rem Each test prints its name, then info lines, then "RESULT: OKAY" or "RESULT: NOT OKAY", then
rem an empty line. The last line runs the argument (EXIT), which ends cmd.

echo Network adapter with an IPv4 address
ipconfig | find "IPv4" >nul
if errorlevel 1 (echo No network adapter has an IPv4 address.& echo RESULT: NOT OKAY) else (echo A network adapter has an IPv4 address.& echo RESULT: OKAY)
echo.

echo WLAN service
sc query WlanSvc | find "RUNNING" >nul
if errorlevel 1 (echo The WLAN service is not running.& echo RESULT: NOT OKAY) else (echo The WLAN service is running.& echo RESULT: OKAY)
echo.

%1
