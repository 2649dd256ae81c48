namespace ObriNo.Infrastructure.Attributes
{
    /// <summary>
    /// Determines the loading order of the required modules for the program
    /// </summary>
    public enum ModuleLoadOrder
    {
        First,
        Second,
        Third,
        Fourth
    }
}
