/*
 * Picks the speed or date layout for a reset parameter from its code, but only when the parameter
 * has a current value; any other case gets an empty template.
 */
using BeldaRen.Models;
using System;
using Xamarin.Forms;

namespace BeldaRen.template
{
  internal class FuctionParameterResetTemplate : DataTemplateSelector
  {
    public DataTemplate tempDate { get; set; }

    public DataTemplate tempSpeed { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      try
      {
        DataTemplate template = new DataTemplate();

        var paramObj = item as ParameterModel;
        // A null or non-ParameterModel item makes this access throw, and the catch then returns a
        // null template.
        if (paramObj.CurrentValue != null)
        {
          if (paramObj.Code == "P1RZE" || paramObj.Code == "P1I80")
          {
            template = tempSpeed;
          }
          else if (paramObj.Code == "P1RZF" || paramObj.Code == "P1QCQ")
          {
            template = tempDate;
          }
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
