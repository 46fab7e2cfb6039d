namespace FKModels
{
    /// <summary>
    /// One entry of the font library list. Nothing reads its fields, so it declares none.
    /// </summary>
    public class Library
    {
    }
}
