/*
 * Gives a group row the group layout only when its name is exactly "SimpleData"; any other group,
 * or an item that is not a GroupListModel, gets an empty template.
 */
using BeldaRen.View.GdAuthor;
using System;
using Xamarin.Forms;

namespace BeldaRen.template
{
  public class GroupListTemplate : DataTemplateSelector
  {
    public DataTemplate groupdatatemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      try
      {
        DataTemplate template = new DataTemplate();

        var paramObj = item as GroupListModel;
        if (paramObj != null)
        {
          // The comparison is ordinal and case-sensitive.
          if (paramObj.group_name == "SimpleData")
          {
            template = groupdatatemplate;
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
