// Stands in for JsMin, the outside JavaScript minifier that 001 InstanceConfig.cs:691-693 calls
// (new JsMin().Go(file) minifies a generated ad script file in place); the work is done by the
// NuGet package NUglify.
public class JsMin
{
    public void Go(string path)
    {
        NUglify.UglifyResult result = NUglify.Uglify.Js(System.IO.File.ReadAllText(path));
        if (!result.HasErrors)
        {
            System.IO.File.WriteAllText(path, result.Code, new System.Text.UTF8Encoding(false));
        }
    }
}
