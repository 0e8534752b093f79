/*
 * Declares a page whose constructor only builds its XAML-defined layout, plus a set of
 * property-only classes. RootObject nests Value, which holds Support and two readings that each
 * pair a double with unit strings; Support wraps Value2, whose eight properties each wrap a single
 * int. None of these classes holds logic or validation, so any values, including null nested
 * objects, pass through unchanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Controls;
using BeldaRen.Views;
using BeldaRen.View;
using Plugin.Connectivity;
using MigraDocCore.DocumentObjectModel;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class AddParameterPage : BasePage
    {
        public AddParameterPage()
        {
            // InitializeComponent loads the page's XAML, so controls defined there can only be
            // used after this call.
            InitializeComponent();
        }
   
    }
    /// <summary>
    /// Both strings default to null and nothing here checks them.
    /// </summary>
    public class AddParameterModel
    {
        public string pid { get; set; }
        public string description { get; set; }
    }
    public class ECT1SUPPORT
    {
        public int Value { get; set; }
    }

    public class ECT2SUPPORT
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT2
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT3
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT4
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT5
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT6
    {
        public int Value { get; set; }
    }

    public class ISORESERVEDBIT7
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// Each property is a separate reference type holding one int, so a missing entry is null
    /// rather than zero and readers must null-check before using Value.
    /// </summary>
    public class Value2
    {
        public ECT1SUPPORT ECT1_SUPPORT { get; set; }
        public ECT2SUPPORT ECT2_SUPPORT { get; set; }
        public ISORESERVEDBIT2 ISO_RESERVED_BIT2 { get; set; }
        public ISORESERVEDBIT3 ISO_RESERVED_BIT3 { get; set; }
        public ISORESERVEDBIT4 ISO_RESERVED_BIT4 { get; set; }
        public ISORESERVEDBIT5 ISO_RESERVED_BIT5 { get; set; }
        public ISORESERVEDBIT6 ISO_RESERVED_BIT6 { get; set; }
        public ISORESERVEDBIT7 ISO_RESERVED_BIT7 { get; set; }
    }

    public class Support
    {
        public Value2 Value { get; set; }
    }
    public class Temp1
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }
    /// <summary>
    /// Same shape as Temp1 but a distinct type, so an instance of one cannot be assigned to the
    /// other.
    /// </summary>
    public class Temp2
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Value
    {
        public Support Support { get; set; }
        public Temp1 Temp1 { get; set; }
        public Temp2 Temp2 { get; set; }
    }
    /// <summary>
    /// Top of the nesting: RootObject.Value.Support.Value reaches Value2, and
    /// RootObject.Value.Temp1 reaches a reading.
    /// </summary>
    public class RootObject
    {
        public Value Value { get; set; }
    }

}
