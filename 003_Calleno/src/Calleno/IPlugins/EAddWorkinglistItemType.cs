/*
 * Lists the ways an item can be added to the working list.
 */
namespace Calleno.IPlugins
{
    public enum EAddWorkinglistItemType
    {
        RefreshAllList,
        AddNewItemAfterList,
        AddItemFromSpecifyIndex
    }
}
