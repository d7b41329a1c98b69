// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Icon names used by the program's navigation items.</summary>
    public enum PackIconKind
    {
        Tune,
        Color,
        Account,
    }
}
