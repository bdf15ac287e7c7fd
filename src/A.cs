// The compiled library's hidden string table is not in this source. This declaration only lets
// src/Ageingdetails.Sebiblocknewpurchase_oldAgeing.cs build: it holds no strings, decodes nothing
// and returns string.Empty for every key, so Sebiblocknewpurchase_oldAgeing cannot do its work.
namespace A
{
    internal static class c5017699bd238949a5e6169185bb7bd00
    {
        internal static string cefacc22d6b4f97f3e9b910add22e9b3f(int tnKey)
        {
            return string.Empty;
        }
    }
}
