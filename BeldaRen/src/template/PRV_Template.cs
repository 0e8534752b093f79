/*
 * Chooses the pressure valve reset layout from the parameter code: P1MDY gets the speed layout,
 * P1MDX the date layout, and any other code an empty template.
 */
using BeldaRen.Models;
using System;
using Xamarin.Forms;

namespace BeldaRen.template
{
  public class PRV_Template : DataTemplateSelector
  {
    public DataTemplate tempDate { get; set; }

    public DataTemplate tempSpeed { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      try
      {
        DataTemplate template = new DataTemplate();

        var paramObj = item as ParameterModel;
        if (paramObj != null)
        {
          if(paramObj.Code == "P1MDY")
          {
            template = tempSpeed;
          }
          else if(paramObj.Code == "P1MDX")
          {
            template = tempDate;
          }
        }
        else
        {
          // A null item or one that is not a ParameterModel falls back to the speed layout instead
          // of an empty one.
          template = tempSpeed;
        }

        
        return template;
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
