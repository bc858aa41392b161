/*
 * Holds the formula-mode flag in a single instance created lazily by GetInstance; the flag is
 * stored through ConfigHelper only when IsExternalVersion is set.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Model.Formula;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    public class FormulaConfiger
    {
        static FormulaConfiger m_defaultConfiger = null;

        /// <summary>
        /// ConfigHelper is written only when the value actually changes and IsExternalVersion is
        /// true.
        /// </summary>
        public bool FormulaMode { get { return _FormulaMode; } set { if (value != _FormulaMode) { if(IsExternalVersion)ConfigHelper.UpdateFormulaMode(value); _FormulaMode = value; } } }
        bool _FormulaMode = true;
        public bool IsExternalVersion = false;
        FormulaConfiger()
        {
            FormulaMode = true; ;
        }

        public void InitFormulaMode(bool isExternal)
        {
            IsExternalVersion = isExternal;
            if (IsExternalVersion)
            {
                // Assigning the backing field loads the stored mode without writing it straight
                // back to ConfigHelper.
                _FormulaMode = ConfigHelper.GetFormulaMode();
            }else{
                _FormulaMode = true;
            }
        }

        public static FormulaConfiger GetInstance()
        {
            if (m_defaultConfiger == null)
            {
                m_defaultConfiger = new FormulaConfiger();
            }
            return m_defaultConfiger;
        }
    }
}
