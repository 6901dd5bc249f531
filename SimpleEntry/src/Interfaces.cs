using System;
using System.Windows.Forms;

namespace SimpleEntry
{
    ///<summary>interface that converts between strings and an object value</summary>
    public interface IConverter
    {
        string Format(object o);
        object Parse(string value, out string parseErrorMessage);
    }
    
    ///<summary>interface allowing validation of an entry on a control through the IEditControl that is bound to this object</summary>
    public interface IValidater
    {
        /// <summary>
        /// Returns false on failure, leaving the message in LastError.
        /// </summary>
        bool Validate(object o);
        string LastError { get; }
        /// <summary>
        /// Appends a validator to the end of the chain and returns the head.
        /// </summary>
        IValidater SetNext(IValidater nextValidater);
    }

    ///<summary>interface that is implemented to expose an edit control for this project.</summary>
    public interface IEditControl
    {
        ///<summary>exposes the value of the control as a string</summary>
        string Value {get;set;}

        /// <summary>
        /// The underlying control, used for focus events and for looking up bindings by control.
        /// </summary>
        Control FormControl { get; set; }
    }
    
    ///<summary>interface for encapsulation of accessing db fields and essentially any object</summary>
    public interface IDataElement
    {
        Object Value { get; set;}
        string Name { get; set; }
    }
}
