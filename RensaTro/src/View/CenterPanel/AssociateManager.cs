using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using RensaTro.Data.Formula;

namespace MM.LatexAssociation
{
    /// <summary>
    /// Formula suggestions for the word typed before the caret. The repo holds no keyword table of
    /// its own, so the candidates come from the program's formula catalogue: an entry matches when
    /// its LaTeX command, without the backslash, starts with the keyword without its backslash
    /// (a formula sends the word with it, as in "\fr"). The catalogue has no
    /// vector forms, so isVector changes nothing.
    /// </summary>
    public class AssociateManager
    {
        private static AssociateManager _instance;

        public static AssociateManager ShareInstance()
        {
            if (_instance == null)
            {
                _instance = new AssociateManager();
            }
            return _instance;
        }

        public List<Associate> AssociaText(string keyword, bool isVector)
        {
            List<Associate> associates = new List<Associate>();
            string word = keyword?.TrimStart('\\');
            if (string.IsNullOrEmpty(word))
            {
                return associates;
            }
            var processor = FormulaDataProcessor.GetInstance();
            var items = processor.TemplateItemModels.Concat(processor.SymbolItemModels)
                .Concat(processor.GreekItemModels).Concat(processor.FunctionItemModels);
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Latex) || !item.Latex.TrimStart('\\').StartsWith(word))
                {
                    continue;
                }
                Associate asso = Associate.NewAssociate();
                asso.keyword = keyword;
                asso.latex = item.Latex;
                // The editor counts the range back from the caret, so only its length matters:
                // the typed keyword is replaced, with its backslash.
                asso.TextRange = new Range(0, keyword.Length);
                processor.MoveForInfo.TryGetValue(item.Latex, out int movefor);
                asso.movefor = movefor;
                associates.Add(asso);
            }
            return associates;
        }
    }
}
