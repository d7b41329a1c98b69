namespace SelraNor.Enums
{
    /// <summary>
    /// The part of a permission code that stands for every permission name. With
    /// PermissionAction.ALL it makes the leading "00" of a code, so the seeded "001" allows
    /// everything and "002" denies everything.
    /// </summary>
    public enum PermissionLocation
    {
        Global = 0,
    }
}
