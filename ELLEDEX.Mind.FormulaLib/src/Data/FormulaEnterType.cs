namespace ELLEDEX.Mind.FormulaLib.Data
{
    /// <summary>
    /// 公式输入类型(上下标,运算符,分式等)
    /// </summary>
    public enum FormulaEnterType
    {
        /// <summary>
        /// 公式输入类型 未知
        /// </summary>
        None,

        /// <summary>
        /// 公式输入类型 上下标
        /// </summary>
        Script,

        /// <summary>
        /// 公式输入类型 分式
        /// </summary>
        Fraction,

        /// <summary>
        /// 公式输入类型 运算符
        /// </summary>
        Operator,

        /// <summary>
        /// 公式输入类型 公式表达式
        /// </summary>
        Expression
    }
}
