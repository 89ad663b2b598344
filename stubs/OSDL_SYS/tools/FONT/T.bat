#!/bin/sh
# Stand-in for the OSDL system's font-preparation batch, which runs in cmd.exe; it prepares no fonts.
echo "T.bat stand-in: fonts left as they are"
