#!/usr/bin/env bash
# Stand-in for Microchip's MDB command-line debugger (mdb.bat), a device simulator that this
# machine lacks. It is no simulator: it takes MDB's commands on standard input, and on "run" runs
# the programmed file as a host program, so that the runner's own MDB driver can run.
file=
job=

# Stops the program that runs, with whatever it started; harmless when nothing runs.
halt()
{
    if [ -n "$job" ]; then kill -TERM -- "-$job" 2>/dev/null; job=; fi
}

while IFS= read -r line; do
    line=${line%$'\r'}
    case "$line" in
        device\ *)  echo "Loading content/mplab/pluginBoardSupport.xml" ;;
        program\ *) file=${line#program }; file=${file#\"}; file=${file%\"} ;;
        run)        halt
                    echo ">Running"
                    # Its own process group, so that halt stops the program and what it started;
                    # the breakpoint line stands for the watch on __nm_test_over_flag.
                    setsid bash -c '"$0"; echo "Single breakpoint: @0x9D001000"' "$file" &
                    job=$! ;;
        halt)       halt ;;
        quit)       break ;;
    esac
done
halt
