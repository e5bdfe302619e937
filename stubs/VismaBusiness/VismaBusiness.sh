#!/bin/sh
# Stand-in for the Visma Business program (not the real program), which the Visma Business file import starts as
# '<program> /R"<import file>" /U<user> /P<password>' (the quotes keep the path one argument). It records its
# arguments and the import file it was given in $VISMA_BUSINESS_RECORD (default: runs.log beside this script); it
# fails when the import file is missing.
record="${VISMA_BUSINESS_RECORD:-$(dirname "$0")/runs.log}"
args="$*"
file="${args#/R}"
file="${file%% /U*}"
echo "$(date '+%F %T') $args" >> "$record"
if [ ! -f "$file" ]; then
  echo "import file not found: $file" >> "$record"
  exit 1
fi
echo "import file $file: $(wc -l < "$file") lines" >> "$record"
