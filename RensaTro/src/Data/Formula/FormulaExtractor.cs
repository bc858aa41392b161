using System.Linq;
using ELLEDEX.Business.Repository;

namespace RensaTro.Data
{
    /// <summary>
    /// Gathers the LaTeX of every formula in the loaded maps (the main window saves it as text).
    /// </summary>
    public class FormulaExtractor
    {
        private static readonly FormulaExtractor instance = new FormulaExtractor();

        public static FormulaExtractor GetInstance() => instance;

        /// <summary>
        /// One formula per line.
        /// </summary>
        public string formulaStr => string.Join("\r\n",
            (DataInstanceManager.GetInstance().RootMap?.GetAllMapModel() ?? Enumerable.Empty<ELLEDEX.Business.Model.Map.MapModel>())
            .SelectMany(map => map.GetNodeModels()).SelectMany(node => node.FormulaModels).Select(f => f.formulaLatex));
    }
}
