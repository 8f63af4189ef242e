#!/usr/bin/env python3
# Writes the README's "Stand-ins" list from the header comment of each stub project's files.
import os, re, sys, glob
root = sys.argv[1]
out = []
for d in sorted(glob.glob(f'{root}/stubs/*/')):
    name = os.path.basename(d.rstrip('/'))
    files = sorted(glob.glob(d + '**/*.cs', recursive=True), key=lambda f: (f.count('/'), f))
    files = [f for f in files if '/bin' not in f and '/obj' not in f] or sorted(glob.glob(d + '*.py'))
    if not files: continue
    text = []
    for line in open(files[0], encoding='utf-8', errors='replace'):
        m = re.match(r'\s*(//|#)\s?(.*)', line)
        if not m: break
        text.append(m.group(2).strip())
    desc = re.sub(r'\s+', ' ', ' '.join(text)).strip()
    desc = re.sub(r'^usage:.*', '', desc)
    out.append(f'- `stubs/{name}`: {desc}')
print('\n'.join(out))
