Stand-in for Windows' system folder (%SystemRoot%): a placeholder for the system Wubi table.
The installer only checks that this file exists; it is not a table.
