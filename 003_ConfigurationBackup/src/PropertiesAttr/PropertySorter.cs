/*
 * Expandable type converter that lists an object's properties in PropertyOrderAttribute order. It
 * collects name and order pairs, sorts them, and applies that name order to the descriptor
 * collection.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace ConfigurationBackup.PropertiesAttr
{
  public class PropertySorter : ExpandableObjectConverter
  {
    public override bool GetPropertiesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override PropertyDescriptorCollection GetProperties(
      ITypeDescriptorContext context, object value, Attribute[] attributes)
    {
      var pdc = TypeDescriptor.GetProperties(value, attributes);

      var props = new ArrayList();

      foreach (PropertyDescriptor pd in pdc)
      {
        var attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
        if (attribute != null)
        {
          var propOrder = (PropertyOrderAttribute)attribute;

          props.Add(new PropertyOrderPair(pd.Name, propOrder.Order));
        }
        else
        {
          props.Add(new PropertyOrderPair(pd.Name, 0));
        }
      }

      // Property A with order 2, unmarked Z and B with order 1 sort to Z, B, A. Unmarked
      // properties count as 0 and so come before any positive order.
      props.Sort();

      var propNames = new ArrayList();

      foreach (PropertyOrderPair pop in props)
      {
        propNames.Add(pop.Name);
      }

      return pdc.Sort((string[])propNames.ToArray(typeof(string)));
    }
  }
}
