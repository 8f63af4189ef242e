#!/usr/bin/env python3
# Writes the README's "Left out" section from build/parts/*.props (and program/stub projects):
# each left-out file with its one-line reason, grouped by part and reason.
import re, os, sys, collections, glob
root = sys.argv[1]
groups = collections.OrderedDict()
files = sorted(glob.glob(f'{root}/build/parts/*.props')) + sorted(glob.glob(f'{root}/*/*.csproj')) + sorted(glob.glob(f'{root}/stubs/*/*.csproj'))
for p in files:
    last = None
    pending = False
    text = re.sub(r'<!--.*?-->', lambda m: re.sub(r'\s+', ' ', m.group(0)), open(p).read(), flags=re.S)
    for line in text.splitlines(True):
        if 'does not compile yet' in line: pending = True
        m = re.search(r'<Compile Remove="([^"]+)"\s*/>\s*(<!--\s*(.*?)\s*-->)?', line)
        if not m:
            c = re.match(r'\s*<!--\s*(.*?)\s*-->\s*$', line)
            if c and 'does not compile yet' not in c.group(1) and not c.group(1).startswith('Part '): last = c.group(1)
            if '</ItemGroup>' in line: last = None
            continue
        f = re.sub(r'^\.\./', '', m.group(1).replace('$(RepoRoot)', ''))  # a program project names its part's files from beside it
        if f.startswith('obj*/'): continue  # a stub's own build output folders, not left-out source
        if '**' in f and f.endswith('.xaml.cs'): reason = m.group(3) or last or 'WPF code-behind: WPF is not built here'
        reason = 'does not compile yet (its gaps are not filled)' if pending else (m.group(3) or last or 'second copy')
        reason = re.sub(r'\s+', ' ', reason)
        part = f.split('/')[0]
        groups.setdefault((part, reason), []).append(f[len(part) + 1:] if f.startswith(part + '/') else f)
out = ['## Left out', '', 'Files that stay out of the build, by part, with the reason (each also stands in the part\'s',
       '`build/parts/<part>.props`, or in the program\'s or stub\'s project file).', '']
for (part, reason), fs in groups.items():
    out.append(f'- `{part}`: {reason}: ' + ', '.join(f'`{f}`' for f in fs))
print('\n'.join(out))
