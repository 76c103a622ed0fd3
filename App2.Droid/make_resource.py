#!/usr/bin/env python3
"""Makes the head's Resource class from Resources/ as the Android build does: Debian's aapt
writes R.java (file names lower-cased, as aapt wants them) and its ids are written to C#
under the names that the code uses. Usage: make_resource.py OUTPUT_DIR"""
import os, re, shutil, subprocess, sys

here = os.path.dirname(os.path.abspath(__file__))
out = sys.argv[1]
res, gen = os.path.join(out, "res"), os.path.join(out, "gen")
shutil.rmtree(res, ignore_errors=True)
os.makedirs(gen, exist_ok=True)
names = {}
for kind in os.listdir(os.path.join(here, "Resources")):
    os.makedirs(os.path.join(res, kind))
    for f in os.listdir(os.path.join(here, "Resources", kind)):
        shutil.copy(os.path.join(here, "Resources", kind, f), os.path.join(res, kind, f.lower()))
        names[os.path.splitext(f)[0].lower()] = os.path.splitext(f)[0]
subprocess.run(["aapt", "package", "-f", "-m", "-J", gen, "-S", res,
                "-M", os.path.join(here, "Properties", "AndroidManifest.xml"),
                "-I", "/usr/share/android-framework-res/framework-res.apk"], check=True)
java = open(os.path.join(gen, "App2", "Droid", "R.java")).read()
cs = ["// Made by make_resource.py from aapt's R.java.", "namespace App2.Droid", "{", "    public partial class Resource", "    {"]
for kind, body in re.findall(r"public static final class (\w+) \{(.*?)\}", java, re.S):
    cs += ["        public partial class " + kind.capitalize(), "        {"]
    for name, value in re.findall(r"public static final int (\w+)=(0x[0-9a-f]+);", body):
        cs.append(f"            public const int {names.get(name, name) if kind in ('layout', 'drawable') else name} = {value};")
    cs.append("        }")
cs += ["    }", "}"]
open(os.path.join(out, "Resource.Designer.cs"), "w").write("\n".join(cs) + "\n")
