/*
 * Checks and cleans text typed into a numeric TextBox according to a TextModes value. IsValidText
 * tests the whole string against anchored character-set patterns, and FilterText strips every
 * character outside the same set. Both choose the set from the mode and from whether a minus sign
 * is allowed, and Percentage also limits the value to 0 through 100.
 */
namespace VallaNo.Windows.Text
{
  using System;
  
  using System.Text.RegularExpressions;
  
  using VallaNo.Windows.Controls;

  public class TextAdapter
  {
    #region Private Members
    
    /// <summary>
    /// Static patterns are built once and shared by every call. The anchored ones accept an empty
    /// string and check only which characters appear, not their order, so "1-2" matches this
    /// pattern.
    /// </summary>
    private static Regex INTEGRAL_EXP_NEG = new Regex(@"^[0-9-]*$");
    /// <summary>
    /// The NOT_ patterns match one disallowed character and are not anchored, so Replace removes
    /// every disallowed character wherever it stands.
    /// </summary>
    private static Regex NOT_INTEGRAL_EXP_NEG = new Regex(@"[^0-9-]");
    
    private static Regex INTEGRAL_EXP = new Regex(@"^[0-9]*$");
    private static Regex NOT_INTEGRAL_EXP = new Regex(@"[^0-9]");

    /// <summary>
    /// The decimal sets allow any number of dots, so "1.2.3" matches.
    /// </summary>
    private static Regex NUMERIC_EXP_NEG = new Regex(@"^[0-9.-]*$");
    private static Regex NOT_NUMERIC_EXP_NEG = new Regex(@"[^0-9.-]");
    
    private static Regex NUMERIC_EXP = new Regex(@"^[0-9.]*$");
    private static Regex NOT_NUMERIC_EXP = new Regex(@"[^0-9.]");
    
    #endregion
    
    #region Public Methods
    
    /// <summary>
    ///  Determines valid mode entered by the user in a TextBox
    /// </summary>
    public static bool IsValidText(TextModes mode, string text, bool allowNegativeNumbers = true)
    {
        if (mode == TextModes.Any) 
        {
            return true;
        }
        else if (mode == TextModes.Decimal) 
        {
            if (!allowNegativeNumbers)
              return NUMERIC_EXP.IsMatch(text);
            return NUMERIC_EXP_NEG.IsMatch(text);
        }
        else if (mode == TextModes.Integral) 
        {
            if (!allowNegativeNumbers) 
              return INTEGRAL_EXP.IsMatch(text);
            return INTEGRAL_EXP_NEG.IsMatch(text);
        }
        else if (mode == TextModes.Percentage) 
        {
            // Percentage needs a parsable integer from 0 to 100. "50" is valid, while "150" and
            // "-5" pass the character check but fail the range, and an empty string fails
            // TryParse.
            bool validCharacterSet = false;
    
            if (!allowNegativeNumbers) 
              validCharacterSet = INTEGRAL_EXP.IsMatch(text);
            else 
                validCharacterSet = INTEGRAL_EXP_NEG.IsMatch(text);
    
            if (validCharacterSet)
            {
                int number = 0;
                if (Int32.TryParse(text, out number))
                    return number >= 0 && number <= 100;
            }
            
            return false;
        }
        
        // A mode not handled above accepts any text.
        return true;
    }

    
    public static string FilterText(TextModes mode, string text, bool allowNegativeNumbers = true)
    {
        if (mode == TextModes.Any) 
        {
            return text;
        }
        else if (mode == TextModes.Decimal) 
        {
            if (!allowNegativeNumbers)
              return NOT_NUMERIC_EXP.Replace(text, String.Empty);
            return NOT_NUMERIC_EXP_NEG.Replace(text, String.Empty);
        }
        else if (mode == TextModes.Integral) 
        {
            if (!allowNegativeNumbers)
                return NOT_INTEGRAL_EXP.Replace(text, String.Empty);
            return NOT_INTEGRAL_EXP_NEG.Replace(text, String.Empty);
        }
        else if (mode == TextModes.Percentage) 
        {
            string validCharacterSet = String.Empty;
    
            if (!allowNegativeNumbers)
                validCharacterSet = NOT_INTEGRAL_EXP.Replace(text, String.Empty);
            else
                validCharacterSet = NOT_INTEGRAL_EXP_NEG.Replace(text, String.Empty);
            
            // TryParse leaves number at 0 when it fails, so an empty result, or one too large for
            // Int32, returns "0". A parsed value is clamped: "12a3" becomes 123 and then "100",
            // and "-7" becomes "0".
            int number = 0;
            if (Int32.TryParse(validCharacterSet, out number))
            {
                return Math.Min(100, Math.Max(0, number)).ToString();
            }
            return number.ToString();
        }
        
        // A mode not handled above returns the text unchanged.
        return text;
    }

    #endregion
  }
}
