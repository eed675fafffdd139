/*
 * Declares DialogActor, an empty serializable class with no fields or methods.
 */
namespace DataClasses
{
    [System.Serializable]
    public class DialogActor
    {
    }
}
