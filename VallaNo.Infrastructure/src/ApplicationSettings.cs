/*
 * Plain enumerations for page size, theme names and a yes/no answer. Page size and answer values
 * are fixed at zero and one.
 */
using VallaNo.Dialogs;


namespace VallaNo.Infrastructure
{
    public enum PageSize
    {
        A4 = 0,
        Letter = 1,
    }

    public enum theme
    {
        Windows7 = 0,
        /// <summary>
        /// Unnumbered members count up from Windows7 = 0, so Windows8 is 1 and Vista is 14.
        /// </summary>
        Windows8,
        Windows8Touch,
        Windows10,
        Office_Black,
        Office_Blue,
        Office_Silver,
        Office2013,
        Office2013_LightGray,
        Office2013_DarkGray,
        Summer,
        Transparent,
        ExpressionDark,
        Green,
        Vista
    }

    public enum Answers
    {
        No = 0,
        Yes = 1
    }
}
