/*
 * Shows a live value with the P1UFO layout for that single code and with the default layout for
 * every other code.
 */
using BeldaRen.Models;
using System;
using Xamarin.Forms;

namespace BeldaRen.template
{
  public class LiveParameterTempate : DataTemplateSelector
  {
    public DataTemplate DefaultTemplate { get; set; }

    public DataTemplate P1UFOTemplate { get; set; }


    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      // A null or non-Code item leaves this null, so reading its code throws and the catch returns
      // a null template.
      Code _templateId = item as Code;
      try
      {
        DataTemplate template = new DataTemplate();
        if (_templateId.code == "P1UFO")
        {
          template = this.P1UFOTemplate;
        }
        else
        {
          template = this.DefaultTemplate;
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
