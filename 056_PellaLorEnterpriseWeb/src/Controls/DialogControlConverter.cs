/*
 * Supplies a designer property list with the IDs of DialogWindowBase controls found in the
 * designer's container. GetStandardValues hands the container to GetControls, which filters each
 * component through IncludeControl and returns the IDs sorted. Because the list is not exclusive,
 * a value typed by hand that is not in the list is still accepted.
 */
using System;

using System.ComponentModel;
using System.Web.UI;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
    /// A class that supplies web controls to a designer.
	/// </summary>
	public class DialogControlConverter : StringConverter
	{
		/// <summary>
        /// Gets whether the current conversion context supports a standard set of values that can be picked from a list.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <returns>true.</returns>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
        /// Gets whether StandardValues is an exclusive list of possible values, using the IsValid method to validate.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <returns>false.</returns>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <summary>
        /// Gets a collection of standard values for the data type this converter supports.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context that can be used to extract additional information about the environment from which this converter is being invoked.</param>
		/// <returns>A collection of dialog control IDs.</returns>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Without a context or container there is nothing to scan, so null is returned rather
			// than an empty collection.
			if(context == null || context.Container == null)
				return null;
			
            // GetControls always returns an array, possibly empty, so in practice the null branch
            // below is not reached.
            var controls = GetControls(context.Container);
            if (controls != null)
            {
                return new StandardValuesCollection(controls);
            }
            return null;
		}

		private object[] GetControls(System.ComponentModel.IContainer container)
		{
			/*Inspect the controls contained by the page and grab IDs of dialog windows*/
            var dropList = new System.Collections.ArrayList();
			
			foreach (System.ComponentModel.IComponent c in container.Components)
            {
                var ctl = c as Control;
                // The Page is skipped because the page itself is among the designer's components.
                // Controls with a null or empty ID are dropped, since only IDs go into the list.
                if (ctl != null && !(ctl is Page) && ctl.ID != null && ctl.ID.Length > 0 && IncludeControl(ctl))
                { 				
					dropList.Add(ctl.ID);
				} 
			}
			// Comparer.Default orders the string IDs, so dlgB and dlgA come back as dlgA, dlgB.
			// Two controls that share an ID both appear.
			dropList.Sort(System.Collections.Comparer.Default); // sorting the collection
            return dropList.ToArray();
		}

		private bool IncludeControl(System.Web.UI.Control serverControl) 
		{
			// Subclasses of DialogWindowBase also pass this check.
			if(serverControl is DialogWindowBase)
				return true;

			return false;
		}
    }
}
