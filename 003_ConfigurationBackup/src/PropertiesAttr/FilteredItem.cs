/*
 * Hides properties from property grids according to DynamicPropertyFilterAttribute. Every
 * descriptor query except the property queries goes straight to TypeDescriptor with
 * noCustomTypeDesc set, so the framework does not call back into this object. Both property
 * queries go through GetFilteredProperties, which builds a new collection holding only the visible
 * descriptors.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ConfigurationBackup.PropertiesAttr
{
  [DataContract]
  public class FilteredItem : ICustomTypeDescriptor
  {
    #region ICustomTypeDescriptor Members

    public TypeConverter GetConverter()
    {
      return TypeDescriptor.GetConverter(this, true);
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
      return TypeDescriptor.GetEvents(this, attributes, true);
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
    {
      return TypeDescriptor.GetEvents(this, true);
    }

    public string GetComponentName()
    {
      return TypeDescriptor.GetComponentName(this, true);
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
      // The property values live on this object itself.
      return this;
    }

    public AttributeCollection GetAttributes()
    {
      return TypeDescriptor.GetAttributes(this, true);
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
      return GetFilteredProperties(attributes);
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      return GetFilteredProperties(new Attribute[0]);
    }

    public object GetEditor(Type editorBaseType)
    {
      return TypeDescriptor.GetEditor(this, editorBaseType, true);
    }

    public PropertyDescriptor GetDefaultProperty()
    {
      return TypeDescriptor.GetDefaultProperty(this, true);
    }

    public EventDescriptor GetDefaultEvent()
    {
      return TypeDescriptor.GetDefaultEvent(this, true);
    }

    public String GetClassName()
    {
      return TypeDescriptor.GetClassName(this, true);
    }

    #endregion

    protected PropertyDescriptorCollection GetFilteredProperties(Attribute[] attributes)
    {
      // noCustomTypeDesc avoids recursing into this class. The controlling property is looked up
      // in this same attribute-filtered collection.
      var pdc = TypeDescriptor.GetProperties(this, attributes, true);

      var props = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

      foreach (PropertyDescriptor pd in pdc)
      {
        var removeProp = false;

        foreach (Attribute atr in pd.Attributes)
        {
          if (atr is DynamicPropertyFilterAttribute)
          {
            var dynamicPropertyFilter = (DynamicPropertyFilterAttribute)atr;
            var temp = pdc[dynamicPropertyFilter.PropertyName];

            // A null controlling value leaves the property visible.
            if (temp.GetValue(this) != null)
            {
              // With ShowOn "Full,Diff", a controlling value of "Diff" keeps the property and
              // "Copy" hides it. Entries are not trimmed, so "Full, Diff" would need " Diff". When
              // a property has several filter attributes, the last one with a non-null value
              // decides.
              removeProp = dynamicPropertyFilter.ShowOn.Split(new[] { "," }, StringSplitOptions.None).All(s => s != temp.GetValue(this).ToString());
            }
          }
        }
        if (!removeProp)
        {
          props.Add(pd);
        }
      }
      return props;
    }
  }
}
