#!/bin/sh
dotnet build src -v q >/dev/null || exit 1
passed=0 failed=0
check() {
    if (printf "$2"; sleep 1) | dotnet src/bin/Debug/net10.0/LordeNex.dll | tr '\n' '|' | grep -q "$3"
    then passed=$((passed + 1))
    else failed=$((failed + 1)); echo "FAIL: $1"
    fi
}
check start '' '^image: appicon_blue.png|$'
check popover 'click\nclick\n' 'popover shown|button: Acknowledge|web view: http://localhost|popover closed|$'
check button 'click\nGoButton:\n' 'localhost|popover closed|$'
check link 'click\nopen app://acknowledge\n' 'localhost|popover closed|'
check fragment 'click\nopen http://localhost/#acknowledge\n' '#acknowledge|popover closed|$'
check newwindow 'click\nopen http://localhost/?targetnewwindow\n' 'popover closed|browser: http://localhost/?targetnewwindow|'
check about 'click\nabout:\n' 'about panel|$'
check recent 'click\nrecent:\nGoButton:\n' 'button hidden|web view: http://localhost/recent|nothing to click for GoButton:|$'
check settings 'click\nsettings:\n' 'button hidden|web view: http://localhost/settings|$'
check quit 'click\nquit:\nclick\n' 'localhost|$'
check serverurl 'click\neditserverurl:\nhttp://example.test\nclick\nclick\n' 'alert: Server URL|.*web view: http://example.test|$'
check cursor 'click\nhover\nleave\n' 'cursor: pointing hand|cursor: arrow|$'
echo "$passed passed, $failed failed"
[ $failed = 0 ]
