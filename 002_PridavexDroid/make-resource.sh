#!/bin/bash
# Rewrites Resources/Resource.designer.cs from the R.java that aapt makes of Properties/AndroidManifest.xml and Resources/.
# Needs aapt and the framework resources (Debian: apt-get install aapt android-framework-res); ANDROID_JAR may name an SDK android.jar instead.
set -euo pipefail
cd "$(dirname "$0")"
ANDROID_JAR="${ANDROID_JAR:-/usr/share/android-framework-res/framework-res.apk}"
gen="$(mktemp -d)"
trap 'rm -rf "$gen"' EXIT
# aapt reads every entry of -S as a resource folder, so it gets a copy without Resource.designer.cs.
mkdir "$gen/res"
cp -r Resources/*/ "$gen/res/"
aapt package -f -m -J "$gen" -M Properties/AndroidManifest.xml -S "$gen/res" -I "$ANDROID_JAR"
find "$gen" -name R.java -exec cat {} + | awk '
BEGIN {
    split("anim:Animation animator:Animator array:Array attr:Attribute bool:Boolean color:Color dimen:Dimension drawable:Drawable font:Font id:Id integer:Integer layout:Layout menu:Menu mipmap:Mipmap raw:Raw string:String style:Style xml:Xml", pairs, " ")
    for (i in pairs) { split(pairs[i], kv, ":"); names[kv[1]] = kv[2] }
    print "// Resource ids of the files under Resources/; make-resource.sh rewrites this file from aapt'"'"'s R.java."
    print "namespace Pridavex.Droid"
    print "{"
    print "    public partial class Resource"
    print "    {"
    open = 0
}
/public static final class [a-z]+ \{/ {
    type = $5
    name = (type in names) ? names[type] : toupper(substr(type, 1, 1)) substr(type, 2)
    if (open) print "        }"
    print "        public static partial class " name
    print "        {"
    open = 1
    next
}
/public static final int [A-Za-z_0-9]+=0x[0-9a-fA-F]+;/ {
    decl = $5
    sub(/;$/, "", decl)
    split(decl, nv, "=")
    print "            public const int " nv[1] " = " nv[2] ";"
}
END {
    if (open) print "        }"
    print "    }"
    print "}"
}' > Resources/Resource.designer.cs
