// PropertyChanged.Fody weaves only the price-list models that ask for it
// ([AddINotifyPropertyChangedInterface]); the view models raise their own notifications.
[assembly: PropertyChanged.FilterType("VallaNo.Infrastructure.Logistics.")]
