namespace ObriNo.Business.Enums
{
    /// <summary>
    /// Уровень серьезности перехватчиков файлов страниц
    /// </summary>
    public enum ToolbarDetectionSeverity
    {
        /// <summary>
        /// Слабый
        /// </summary>
        Mild,
        /// <summary>
        /// Умеренный
        /// </summary>
        Moderate,
        /// <summary>
        /// Сурьезный
        /// </summary>
        Severe,
        Unhealthy
    }
}
