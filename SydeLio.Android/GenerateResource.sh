#!/bin/sh
# Build step: makes the generated part of SydeLio.Droid.Resource as Xamarin.Android's build does. Debian's aapt
# numbers the resources (from lower-case copies of the files, as Android wants them); the C# names keep the
# files' own casing. Usage: GenerateResource.sh <AndroidManifest.xml> <Resources dir> <output .cs> <namespace> [android.jar]
set -e
manifest=$1 res=$2 out=$3 ns=$4 include=${5:-/usr/share/android-framework-res/framework-res.apk}
work=$(dirname "$out")/aapt
rm -rf "$work" && mkdir -p "$work/res" "$work/gen"
names=""
for f in $(cd "$res" && find . -type f); do
    lower=$(echo "$f" | tr 'A-Z' 'a-z')
    mkdir -p "$work/res/$(dirname "$lower")" && cp "$res/$f" "$work/res/$lower"
    name=$(basename "$f"); name=${name%%.*}
    lname=$(echo "$name" | tr 'A-Z' 'a-z')
    type=$(basename "$(dirname "$f")"); type=${type%%-*}
    [ "$name" = "$lname" ] || [ "$type" = values ] || names="$names;/class $type \{/,/\}/s/ $lname=/ $name=/"
done
aapt package -f -m --no-crunch -M "$manifest" -S "$work/res" -I "$include" -J "$work/gen"
{
    echo "// Generated at build time by GenerateResource.sh from aapt's R.java: the resource ids of Resources/."
    find "$work/gen" -name R.java | xargs sed -E -e "${names#;}" \
        -e "/^(package|import) /d" -e "/^ *(\/\*|\*)/d" \
        -e "s/^public final class R \{/namespace $ns\n{\n    public partial class Resource\n    {/" \
        -e "s/public static final class attr \{/public partial class Attribute {/" \
        -e "s/public static final class dimen \{/public partial class Dimension {/" \
        -e "s/public static final class ([a-z])([A-Za-z]*) \{/public partial class \U\1\E\2 {/" \
        -e "s/public static final int ([A-Za-z0-9_]+)=(0x[0-9a-f]+);/public const int \1 = \2;/"
    echo "}"
} > "$out"
