/*
 * Wraps any value so it can sit in collections that require ICoCollectable. Implicit conversions
 * wrap and unwrap it, and unwrapping a null wrapper throws NullReferenceException.
 */
namespace DG.EA.BL
{
  public class DGObject<T> : DG.Utils.ICoCollectable
  {
    private T _value;
    public static implicit operator T(DGObject<T> me)
    {
      return me._value;
    }
    public static implicit operator DGObject<T>(T you)
    {
      DGObject<T> you_obj = new DGObject<T>();
      you_obj._value = you;
      return you_obj;
    }
    public T Value { get { return _value; } set{_value = value;}}
  }
}
