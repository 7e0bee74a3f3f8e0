/*
 * Appends child controls and raw HTML text to an ASP.NET ControlCollection in a fluent style. A
 * small struct holds the target collection; each of its Add overloads appends in argument order
 * and returns the struct, so calls can be chained, and strings are wrapped in LiteralControl
 * instances. The static class builds such a struct from a parent control or a collection and
 * forwards each overload to it. Two of its methods are extension methods: one on ControlCollection
 * for a single string, one on Control for a mixed params list.
 */
using System.Web.UI;
using System;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Holds only a reference to the target collection, so the copies returned by each Add still
    /// append to the same collection and chaining works although this is a struct. A
    /// default-constructed instance has no collection and throws on its first Add.
    /// </summary>
    public struct ControlCollectionExtensionHelperContext
    {
        private readonly ControlCollection _controlCollection;

        /// <summary>
        /// Uses the parent's Controls collection; a null parent throws NullReferenceException here.
        /// </summary>
        public ControlCollectionExtensionHelperContext(Control parentControl)
            : this(parentControl.Controls)
        {
        }

        public ControlCollectionExtensionHelperContext(ControlCollection controlCollection)
        {
            _controlCollection = controlCollection;
        }

        public ControlCollectionExtensionHelperContext Add(Control ctrl)
        {
            _controlCollection.Add(ctrl);
            return this;
        }

        public ControlCollectionExtensionHelperContext Add(String html)
        {
            // Wraps the text in a LiteralControl, which renders it as given, without encoding.
            _controlCollection.Add(new LiteralControl(html));
            return this;
        }

        /// <summary>
        /// Appends three children in order: prefix literal, control, suffix literal;
        /// Add("&lt;b&gt;", label, "&lt;/b&gt;") leaves label between two literals.
        /// </summary>
        public ControlCollectionExtensionHelperContext Add(String htmlPrefix, Control ctrl, String htmlSuffix)
        {
            var context = Add(htmlPrefix);
            return context.Add(ctrl).Add(htmlSuffix);
        }


        public ControlCollectionExtensionHelperContext Add(String htmlPrefix, Control ctrl)
        {
            return Add(htmlPrefix).Add(ctrl);
        }

        public ControlCollectionExtensionHelperContext Add(Control ctrl, String htmlSuffix)
        {
            return Add(ctrl).Add(htmlSuffix);
        }

        /// <summary>
        /// Appends each element in array order, and an empty array adds nothing. Any element that
        /// is neither a Control nor a String, null included, throws ArgumentException with its
        /// index, and the elements before it stay appended.
        /// </summary>
        public ControlCollectionExtensionHelperContext Add(params object[] ctrlOrStrings)
        {
            for(int index = 0, count = ctrlOrStrings.Length;index != count;++index)
            {
                var ctrlOrString = ctrlOrStrings[index];
                if (ctrlOrString is Control)
                {
                    Add(ctrlOrString as Control);
                }
                else if (ctrlOrString is String)
                {
                    Add(ctrlOrString as String);
                }
                else
                {
                    throw new ArgumentException("Object at index " + index + " neither a Control or String");
                }
            }
            return this;
        }
    }

    /// <summary>
    /// Each method makes a fresh context around the collection, forwards to the matching context
    /// overload and returns that context, so callers can keep chaining.
    /// </summary>
    public static class ControlCollectionExtensionHelper
    {
        public static ControlCollectionExtensionHelperContext CreateContext(Control parentCtrl)
        {
            return new ControlCollectionExtensionHelperContext(parentCtrl);
        }

        public static ControlCollectionExtensionHelperContext CreateContext(ControlCollection collection)
        {
            return new ControlCollectionExtensionHelperContext(collection);
        }

        public static ControlCollectionExtensionHelperContext Add(Control parentCtrl, Control ctrl)
        {
            return Add(parentCtrl.Controls, ctrl);
        }

        public static ControlCollectionExtensionHelperContext Add(ControlCollection collection, Control ctrl)
        {
            var context = new ControlCollectionExtensionHelperContext(collection);
            return context.Add(ctrl);
        }

        public static ControlCollectionExtensionHelperContext Add(Control parentCtrl, String html)
        {
            return Add(parentCtrl.Controls, html);
        }

        /// <summary>
        /// Extension method, so collection.Add(html) appends the text as a literal.
        /// </summary>
        public static ControlCollectionExtensionHelperContext Add(this ControlCollection collection, String html)
        {
            var context = new ControlCollectionExtensionHelperContext(collection);
            return context.Add(html);
        }

        public static ControlCollectionExtensionHelperContext Add(Control parentCtrl, String htmlPrefix, Control ctrl, String htmlSuffix)
        {
            return Add(parentCtrl.Controls, htmlPrefix, ctrl, htmlSuffix);
        }

        public static ControlCollectionExtensionHelperContext Add(ControlCollection collection, String htmlPrefix, Control ctrl, String htmlSuffix)
        {
            var context = new ControlCollectionExtensionHelperContext(collection);
            return context.Add(htmlPrefix, ctrl, htmlSuffix);
        }

        public static ControlCollectionExtensionHelperContext Add(Control parentCtrl, String htmlPrefix, Control ctrl)
        {
            return Add(parentCtrl.Controls, htmlPrefix, ctrl);
        }

        public static ControlCollectionExtensionHelperContext Add(ControlCollection collection, String htmlPrefix, Control ctrl)
        {
             var context = new ControlCollectionExtensionHelperContext(collection);
             return context.Add(htmlPrefix, ctrl);
        }

        public static ControlCollectionExtensionHelperContext Add(Control parentCtrl, Control ctrl, String htmlSuffix)
        {
            return Add(parentCtrl.Controls, ctrl, htmlSuffix);
        }

        public static ControlCollectionExtensionHelperContext Add(ControlCollection collection, Control ctrl, String htmlSuffix)
        {
            var context = new ControlCollectionExtensionHelperContext(collection);
            return context.Add(ctrl, htmlSuffix);
        }

        /// <summary>
        /// Extension method: ctrl.Add(a, b, c) appends the mixed list to ctrl.Controls under the
        /// same Control-or-String rule.
        /// </summary>
        public static ControlCollectionExtensionHelperContext Add(this Control parentCtrl, params object[] controlsOrStrings)
        {
            return Add(parentCtrl.Controls, controlsOrStrings);
        }

        public static ControlCollectionExtensionHelperContext Add(ControlCollection collection, params object[] controlsOrStrings)
        {
            var context = new ControlCollectionExtensionHelperContext(collection);
            return context.Add(controlsOrStrings);
        }
    }
}
