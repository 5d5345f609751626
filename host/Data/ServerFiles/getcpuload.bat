#!/bin/sh
# The instancer runs this every 5 s and reads the last word as the CPU load in percent:
# here the 1-minute load average over the processor count.
awk -v n="$(nproc)" '{ printf "%d\n", $1 * 100 / n }' /proc/loadavg
