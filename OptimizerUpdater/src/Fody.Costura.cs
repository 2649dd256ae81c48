/// <summary>
/// Constants recording the versions of the weaving and embedding tools that processed this
/// assembly.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.1.2";

    internal const string Costura = "1.6.2.0";
}
