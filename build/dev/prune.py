#!/usr/bin/env python3
"""Build a project again and again, leaving out every file that has a compile error, until it builds.
usage: [PRUNE_ROOT=tree] [PRUNE_MAP=part:Project/Project.csproj,...] prune.py PROJECT.csproj [slot]
Left-out files go into the props of their part (build/parts/<part>.props) or, for a stub or a
program, into its project file, in a block marked 'does not compile yet'. Taking a file back in is
deleting its line there; csc reports method-body errors only once no declaration error is left."""
import os, re, subprocess, sys, collections
ROOT = os.environ.get('PRUNE_ROOT', os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__)))))
proj = sys.argv[1]; slot = sys.argv[2] if len(sys.argv) > 2 else 'prune'
MARK_B = '  <!-- does not compile yet (left out until its gaps are filled) -->\n  <ItemGroup Label="pending">\n'
MARK_E = '  </ItemGroup>\n'
def build():
    env = dict(os.environ, BUILD_SLOT=slot)
    p = subprocess.run(['dotnet', 'build', proj, '-v', 'q', '-clp:ErrorsOnly', '-clp:NoSummary', '-nologo'],
                       cwd=ROOT, env=env, capture_output=True, text=True)
    return p.returncode, p.stdout + p.stderr
def props_for(rel):
    top = rel.split('/')[0]
    if os.path.exists(f'{ROOT}/build/parts/{top}.props'):
        return f'{ROOT}/build/parts/{top}.props'
    return None
def add_removes(files_by_props):
    for props, files in files_by_props.items():
        s = open(props).read()
        m = re.search(r'  <!-- does not compile yet.*?-->\n  <ItemGroup Label="pending">\n(.*?)  </ItemGroup>\n', s, re.S)
        have = m.group(1) if m else ''
        lines = have + ''.join(f'    <Compile Remove="$(RepoRoot){f}" />\n' for f in sorted(files) if f not in have)
        block = MARK_B + lines + MARK_E
        s = s.replace(m.group(0), block) if m else s.replace('</Project>', block + '</Project>')
        open(props, 'w').write(s)
for rnd in range(60):
    rc, out = build()
    errs = [l for l in out.splitlines() if ': error ' in l]
    if rc == 0 and not errs:
        print('green after', rnd, 'rounds'); break
    files = set()
    other = []
    for l in errs:
        m = re.match(r'\s*(' + re.escape(ROOT) + r'/[^(]+\.cs)\(\d+', l)
        if m: files.add(os.path.relpath(m.group(1), ROOT))
        else: other.append(l)
    if not files:
        print('errors without a source file:'); print('\n'.join(sorted(set(other))[:40])); sys.exit(1)
    byp = collections.defaultdict(set); stray = []
    for f in files:
        p = props_for(f)
        if p: byp[p].add(f)
        else: stray.append(f)
    if stray:
        # files of stub or program projects: the block goes into that project file itself
        pmap = dict(kv.split(':') for kv in os.environ.get('PRUNE_MAP', '').split(',') if kv)
        for f in stray:
            parts = f.split('/')
            if parts[0] == 'stubs':
                d = f'{ROOT}/stubs/{parts[1]}'
                pf = [os.path.join(d, x) for x in os.listdir(d) if x.endswith('.csproj')][0]
            elif parts[0] in pmap:
                pf = f'{ROOT}/{pmap[parts[0]]}'
            else:
                print('no project known for', f); sys.exit(1)
            byp[pf].add(f)
    add_removes(byp)
    print(f'round {rnd}: {len(errs)} errors, left out {len(files)} files', flush=True)
