#!/bin/sh
# The instancer runs this every 5 s and reads the last word as the CPU load in percent: here the
# share of CPU time spent busy over a fifth of a second, from /proc/stat.
read -r _ u n s i w q o t _ < /proc/stat; all=$((u + n + s + i + w + q + o + t)); idle=$((i + w))
sleep 0.2
read -r _ u n s i w q o t _ < /proc/stat; all=$((u + n + s + i + w + q + o + t - all)); idle=$((i + w - idle))
[ "$all" -gt 0 ] || all=1
echo $((100 * (all - idle) / all))
