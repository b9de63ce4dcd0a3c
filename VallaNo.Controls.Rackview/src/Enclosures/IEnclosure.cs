namespace RackViewer.Enclosures
{
    /// <summary>
    /// What a rack holds and the rack builders set: EnclosureControl and its per-model kinds.
    /// </summary>
    public interface IEnclosure
    {
        int Id { get; set; }
        int GroupId { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        string SKU { get; set; }
        string Model { get; set; }
        string DriveFormFactor { get; set; }
        int SizeU { get; set; }
        bool IsControllerEnclosure { get; set; }
        DriveSlots DriveBays { get; set; }
    }
}
