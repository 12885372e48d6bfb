namespace ElveNo
{
    /// <summary>
    /// Effect data refers to operators by ordinal, so append new ones.
    /// </summary>
    public enum EffectOperator
    {
        NOP,//no operation
        ADD,//+
        SUB,//-
        MUL,//*
        DIV,//Division operator
        SET,//=
        CAP,//be at this value or less
        TOMAX,//set to max value (ignores operands)
        TOMIN,//set to min value (ignores operands)
        /// <summary>
        /// From here on the operators are comparisons that produce a condition, not arithmetic.
        /// </summary>
        EQ,
        NEQ,
        GT,
        GTE,
        LT,
        LTE,
        NZ,
        EO_TRUE,
        EO_FALSE,
        /// <summary>
        /// True when the value is at its maximum.
        /// </summary>
        ATMAX,
        ATMIN,  
        NOTMAX,
        NOTMIN,
        BOOL_TRUE,//set the current conditional value to TRUE (ignores operands)
        BOOL_FALSE,//set the current conditional value to FALSE (ignores operands)
        BOOL_TOGGLE,//flip/flop the current conditional value (ignores operands)
    }
}
