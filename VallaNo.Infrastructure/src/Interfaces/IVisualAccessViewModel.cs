namespace VallaNo.Infrastructure.Interfaces
{
    /// <summary>
    /// A view model whose view hands it the service that copies or exports the active visual.
    /// </summary>
    public interface IVisualAccessViewModel
    {
        IVisualAccessService VisualAccessService { get; set; }
    }
}
