#!/bin/sh
# Stand-in for the cabinet's online updater (C:\Game\OnlineUpdate.exe, a Windows program that is not
# here): it downloads and installs nothing, says that it was started and where, and exits.
echo "Online updater started in $(pwd)"
exit 0
