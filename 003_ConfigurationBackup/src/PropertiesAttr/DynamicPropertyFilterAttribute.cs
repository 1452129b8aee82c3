/*
 * Marks a property as visible only while another property, named by PropertyName, holds one of the
 * comma-separated values in ShowOn. FilteredItem reads this marker when it lists properties.
 */
using System;

namespace ConfigurationBackup.PropertiesAttr
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
  public class DynamicPropertyFilterAttribute : Attribute
  {
    private readonly string _propertyName;
    private readonly string _showOn;

    public string PropertyName
    {
      get { return _propertyName; }
    }

    public string ShowOn
    {
      get { return _showOn; }
    }

    public DynamicPropertyFilterAttribute(string propertyName, string value)
    {
      _propertyName = propertyName;
      _showOn = value;
    }
  }
}
