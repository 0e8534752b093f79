/*
 * Picks the written-setting layout from the current value text: a value containing True or False
 * gets the drop-down, a 26-character value the bit layout, and anything else, including a missing
 * value, the normal layout.
 */
using BeldaRen.ViewModels;
using System;
using Xamarin.Forms;

namespace BeldaRen.template
{
  internal class WriteParameterTemplate : DataTemplateSelector
  {
    public DataTemplate _NormalTemplate { get; set; }

    public DataTemplate _DropDownTemplate { get; set; }

    public DataTemplate _BitTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      try
      {
        var paramObj = item as ParameterItem;
        if (paramObj.CurrentValue != null)
        {
          // Contains matches substrings and runs before the length test, so a 26-character value
          // containing "True" still gets the drop-down.
          if (paramObj.CurrentValue.Contains("True") || paramObj.CurrentValue.Contains("False"))
          {
            return _DropDownTemplate;
          }
          else if (paramObj.CurrentValue.Length == 26)
          {
            return _BitTemplate;
          }
          else
          {
            return _NormalTemplate;
          }
        }
        else
        {
          return _NormalTemplate;
        }

      }
      catch (Exception)
      {
        return null;
      }
    }

  }
}
