/*
 * Declares the item brands, and GENERIC is the only member.
 */
namespace Pims
{
    public enum ItemBrand
    {
        GENERIC,
    }
}
