/// <summary>
/// Global constants class (imported with "using static AConst;").
/// </summary>
public static class AConst
{
}
