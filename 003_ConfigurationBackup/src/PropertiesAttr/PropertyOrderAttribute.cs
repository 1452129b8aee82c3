/*
 * Gives a property its sort position for PropertySorter. Lower numbers come first, and unmarked
 * properties count as 0.
 */
using System;

namespace ConfigurationBackup.PropertiesAttr
{
  [AttributeUsage(AttributeTargets.Property)]
  public class PropertyOrderAttribute : Attribute
  {
    private readonly int _order;

    public PropertyOrderAttribute(int order)
    {
      _order = order;
    }

    public int Order
    {
      get { return _order; }
    }
  }
}
