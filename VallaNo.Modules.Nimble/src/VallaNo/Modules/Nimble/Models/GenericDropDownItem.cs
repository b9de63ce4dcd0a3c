namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// An entry of a drop-down list.
    /// </summary>
    public class GenericDropDownItem
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
