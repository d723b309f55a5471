#!/usr/bin/env bash
# Starts the stand-in feed server (stubs/FeedServer) on 127.0.0.1 with the sample folder, and the
# reader pointed at it: a copy of the built program whose configuration file sets RepositoryURL and
# OverskriftDKFeed to the stand-in. Run the README's build command first. Arguments are handed to
# the reader (a feed: link). The server's output goes to the terminal.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=8642
base="http://127.0.0.1:$port"
bin="$here/../src/Newsreader/bin/Debug/net48"
run="$here/FeedServer/bin/NewsInABox"
rm -rf "$run"
cp -r "$bin" "$run"
sed -i -e "s#<!-- <add key=\"RepositoryURL\" value=\"[^\"]*\" /> -->#<add key=\"RepositoryURL\" value=\"$base/repository\" />#" \
       -e "s#<!-- <add key=\"OverskriftDKFeed\" value=\"[^\"]*\" /> -->#<add key=\"OverskriftDKFeed\" value=\"$base/headlines.xml\" />#" \
       "$run/NewsInABox.exe.config"
mono "$here/FeedServer/bin/Debug/net48/FeedServer.exe" "$here/FeedServer/sample" "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
MONO_IOMAP=all mono "$run/NewsInABox.exe" "$@"
