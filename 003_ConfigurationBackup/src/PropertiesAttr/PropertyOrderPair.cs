/*
 * Pairs a property name with its order number so that ArrayList.Sort in PropertySorter can sort
 * them. Lower orders come first, and equal orders fall back to a culture-sensitive name
 * comparison.
 */
using System;

namespace ConfigurationBackup.PropertiesAttr
{
  public class PropertyOrderPair : IComparable
  {
    private readonly string _name;
    private readonly int _order;

    public PropertyOrderPair(string name, int order)
    {
      _order = order;
      _name = name;
    }

    public string Name
    {
      get { return _name; }
    }

    public int CompareTo(object obj)
    {
      // Any argument that is not a PropertyOrderPair throws on this cast.
      var otherValue = ((PropertyOrderPair)obj)._order;
      if (otherValue == _order)
      {
        var s = ((PropertyOrderPair)obj)._name;
        return string.Compare(_name, s);
      }
      if (otherValue > _order)
      {
        return -1;
      }
      return 1;
    }
  }
}
