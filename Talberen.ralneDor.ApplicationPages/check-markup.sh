#!/usr/bin/env bash
# Compiles CENTRAL's markup (every .aspx, .ascx and .asmx under _layouts/ and _vti_bin/ of 038 and 046) against the
# built classes, under Mono's System.Web with the SharePoint stand-in's types, in an in-process ASP.NET host
# (ApplicationHost.CreateApplicationHost + SimpleWorkerRequest). A page or control passes when it compiles and every
# control field of its class is built from the markup with the field's own type. Run after `dotnet build Enterprise.sln`.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
app=$(mktemp -d)
trap 'rm -rf "$app"' EXIT
mkdir "$app/bin"
for part in Talberen.ralneDor.ApplicationPages Talberen.ralneDor.Workflows; do
  cp "$root/$part"/bin/Debug/net48/*.dll "$app/bin/"
  for dir in _layouts _vti_bin; do
    if [ -d "$root/$part/$dir" ]; then cp -r "$root/$part/$dir" "$app/"; fi
  done
done
# One assembly per file, so that an error is told against its own file.
echo '<configuration><system.web><compilation batch="false" /></system.web></configuration>' > "$app/web.config"
cat > "$app/MarkupCheck.cs" <<'EOF'
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;

public class MarkupCheck : MarshalByRefObject
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public int Run(string dir)
    {
        // Mono maps virtual paths through the current request, and reads .asmx through its application.
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
        HttpContext.Current.ApplicationInstance = new HttpApplication();
        int failed = 0;
        var files = Directory.GetFiles(dir, "*.as?x", SearchOption.AllDirectories).Where(f => !f.StartsWith(Path.Combine(dir, "bin")));
        foreach (string file in files.OrderBy(f => f))
        {
            string path = "/" + file.Substring(dir.Length).TrimStart('/');
            string error = null;
            try
            {
                Type type = BuildManager.GetCompiledType(path);
                if (!path.EndsWith(".asmx"))
                    for (Type c = type.BaseType; c.Assembly != typeof(Control).Assembly && c.Assembly.GetName().Name != "Microsoft.SharePoint"; c = c.BaseType)
                        foreach (FieldInfo field in c.GetFields(Members).Where(f => !f.IsPrivate && typeof(Control).IsAssignableFrom(f.FieldType)))
                            if (type.GetMethod("__BuildControl_" + field.Name, Members) == null || type.GetField(field.Name, Members) != null)
                                error = (error == null ? "" : error + ", ") + field.Name + " (" + field.FieldType.Name + ") not built from the markup";
            }
            catch (HttpCompileException e)
            {
                error = string.Join("; ", e.Results.Errors.Cast<object>());
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            Console.WriteLine((error == null ? "ok   " : "FAIL ") + path + (error == null ? "" : ": " + error));
            if (error != null)
                failed++;
        }
        Console.WriteLine(failed == 0 ? "markup: ok" : "markup: " + failed + " failed");
        return failed;
    }

    public static int Main(string[] args)
    {
        var host = (MarkupCheck)ApplicationHost.CreateApplicationHost(typeof(MarkupCheck), "/", args[0]);
        return host.Run(args[0]);
    }
}
EOF
mcs -nologo -r:System.Web.dll -out:"$app/bin/MarkupCheck.exe" "$app/MarkupCheck.cs"
mono "$app/bin/MarkupCheck.exe" "$app"
