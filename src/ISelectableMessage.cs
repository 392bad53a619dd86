/// <summary>
/// Marks the component that takes a selected object's messages. Selectable.Message finds it with
/// GetComponent and calls its Action1, Action1Short, Action1Long, Action2, ... methods by name.
/// </summary>
public interface ISelectableMessage
{
}
