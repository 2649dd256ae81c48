/*
 * Declares an empty settings class with no fields, properties or methods.
 */
namespace SpeedBoosterModule.Models.Settings
{
    public class SpeedBoosterSettings
    {
    }
}
