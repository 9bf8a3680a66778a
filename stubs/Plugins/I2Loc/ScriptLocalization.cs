// Stands in for I2 Localization (I2.Loc), written for this project: no language data is shipped, so a term
// translates to itself.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term) { return Term; }
    }
}
