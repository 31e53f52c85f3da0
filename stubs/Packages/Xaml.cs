// Stand-in for Xamarin.Forms.Xaml (not served here): reads a page's embedded .xaml at run time and builds its
// element tree by reflection. The partial class with its fields and InitializeComponent is written at build time
// by Xaml.targets beside this file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip,
        Compile
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is thrown away here, whereas Xamarin.Forms keeps it on the attribute.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xcoOptions) { }
    }

    public static class XamlLoader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";

        // Builds the tree of the .xaml whose x:Class is the type of objRoot; returns the x:Name'd objects.
        public static Dictionary<string, object> Load(object objRoot)
        {
            Type typRoot = objRoot.GetType();
            Assembly asmRoot = typRoot.Assembly;
            foreach (string strResource in asmRoot.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                XElement xeRoot;
                using (var srReader = new StreamReader(asmRoot.GetManifestResourceStream(strResource)))
                {
                    xeRoot = XElement.Parse(srReader.ReadToEnd());
                }
                if ((string)xeRoot.Attribute(XName.Get("Class", XamlNamespace)) == typRoot.FullName)
                {
                    var dicNames = new Dictionary<string, object>();
                    Populate(objRoot, xeRoot, new Stack<object>(), objRoot, dicNames);
                    return dicNames;
                }
            }
            throw new InvalidOperationException("No XAML found for " + typRoot.FullName);
        }

        /// <summary>
        /// Only the CLR namespace before the first ';' is used, and the type is looked for only in
        /// assemblies already loaded, so an assembly= part is ignored, unlike Xamarin.Forms, which
        /// loads the named assembly.
        /// </summary>
        static Type ResolveType(XName xnName)
        {
            string strNamespace = xnName.NamespaceName == FormsNamespace
                ? "Xamarin.Forms"
                : xnName.NamespaceName.Replace("clr-namespace:", "").Split(';')[0];
            string strFullName = strNamespace + "." + xnName.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(strFullName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown XAML type " + strFullName);
        }

        static void Populate(object objTarget, XElement xeElement, Stack<object> stkParents, object objRoot, Dictionary<string, object> dicNames)
        {
            stkParents.Push(objTarget);
            foreach (var xaAttribute in xeElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (xaAttribute.Name.Namespace == XamlNamespace)
                {
                    if (xaAttribute.Name.LocalName == "Name")
                    {
                        dicNames[xaAttribute.Value] = objTarget;
                        ((Element)objTarget).StyleId = xaAttribute.Value;
                    }
                    continue;
                }
                string strName = xaAttribute.Name.LocalName;
                EventInfo eiEvent = objTarget.GetType().GetEvent(strName);
                if (eiEvent != null)
                {
                    var miHandler = objRoot.GetType().GetMethod(xaAttribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eiEvent.AddEventHandler(objTarget, Delegate.CreateDelegate(eiEvent.EventHandlerType, objRoot, miHandler));
                }
                else if (xaAttribute.Value.StartsWith("{"))
                {
                    object objValue = ProvideValue(xaAttribute.Value, stkParents);
                    if (objValue is Binding objBinding && objTarget.GetType().GetProperty(strName)?.PropertyType != typeof(BindingBase))
                    {
                        ((BindableObject)objTarget).SetBinding(strName, objBinding);
                    }
                    else
                    {
                        SetValue(objTarget, strName, objValue, xeElement);
                    }
                }
                else
                {
                    SetValue(objTarget, strName, xaAttribute.Value, xeElement);
                }
            }
            foreach (var xeChild in xeElement.Elements())
            {
                if (xeChild.Name.LocalName.Contains('.'))
                {
                    // property element, such as ContentPage.Resources or Grid.RowDefinitions
                    var piProperty = objTarget.GetType().GetProperty(xeChild.Name.LocalName.Split('.')[1]);
                    object objCurrent = piProperty.GetValue(objTarget);
                    foreach (var xeValue in xeChild.Elements())
                    {
                        object objValue = Create(xeValue, stkParents, objRoot, dicNames);
                        if (piProperty.CanWrite && piProperty.PropertyType.IsInstanceOfType(objValue))
                        {
                            piProperty.SetValue(objTarget, objValue);
                        }
                        else
                        {
                            AddTo(objCurrent, objValue, xeValue);
                        }
                    }
                }
                else
                {
                    object objValue = Create(xeChild, stkParents, objRoot, dicNames);
                    var attContent = objTarget.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                    var piContent = attContent == null ? null : objTarget.GetType().GetProperty(attContent.Name);
                    object objContent = piContent == null ? objTarget : piContent.GetValue(objTarget);
                    if (objContent is IList || objContent is IDictionary)
                    {
                        AddTo(objContent, objValue, xeChild);
                    }
                    else
                    {
                        piContent.SetValue(objTarget, objValue);
                    }
                }
            }
            stkParents.Pop();
        }

        static object Create(XElement xeElement, Stack<object> stkParents, object objRoot, Dictionary<string, object> dicNames)
        {
            object objValue = Activator.CreateInstance(ResolveType(xeElement.Name));
            Populate(objValue, xeElement, stkParents, objRoot, dicNames);
            return objValue;
        }

        static void AddTo(object objCollection, object objValue, XElement xeValue)
        {
            if (objCollection is IDictionary dicCollection)
            {
                dicCollection[(string)xeValue.Attribute(XName.Get("Key", XamlNamespace))] = objValue;
            }
            else
            {
                ((IList)objCollection).Add(objValue);
            }
        }

        static void SetValue(object objTarget, string strName, object objValue, XElement xeElement)
        {
            if (strName.Contains('.'))
            {
                // attached property, such as Grid.Row: kept on the element as a stored value
                string[] astrParts = strName.Split('.');
                // The owner type is resolved only so that an unknown one throws. The value is not
                // set through the owner's attached BindableProperty, as Xamarin.Forms does.
                ResolveType(xeElement.GetDefaultNamespace() + astrParts[0]);
                ((BindableObject)objTarget).SetValue(new BindableProperty(strName), objValue);
                return;
            }
            SetProperty(objTarget, strName, objValue);
        }

        public static void SetProperty(object objTarget, string strName, object objValue)
        {
            var piProperty = objTarget.GetType().GetProperty(strName)
                ?? throw new InvalidOperationException(objTarget.GetType().Name + " has no property " + strName);
            piProperty.SetValue(objTarget, objValue is string strValue ? ConvertString(strValue, piProperty.PropertyType) : objValue);
        }

        /// <summary>
        /// The conversion is chosen by target type in a fixed order, and the TypeConverter
        /// attributes that Xamarin.Forms applies are ignored. A double that is not a number, such
        /// as Large, goes through FontSizeConverter.
        /// </summary>
        static object ConvertString(string strValue, Type typTarget)
        {
            Type typPlain = Nullable.GetUnderlyingType(typTarget) ?? typTarget;
            if (typPlain == typeof(string) || typPlain == typeof(object))
            {
                return strValue;
            }
            if (typPlain == typeof(Type))
            {
                return ResolveType(XName.Get(strValue, FormsNamespace));
            }
            if (typPlain.IsEnum)
            {
                return Enum.Parse(typPlain, strValue);
            }
            if (typPlain == typeof(double) && !double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                return new FontSizeConverter().ConvertFromInvariantString(strValue);
            }
            var miParse = typPlain.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) });
            if (miParse != null && typPlain.Namespace != "System")
            {
                return miParse.Invoke(null, new object[] { strValue });
            }
            return Convert.ChangeType(strValue, typPlain, CultureInfo.InvariantCulture);
        }

        // {Binding ...}, {StaticResource ...} and other markup extensions such as {ConstraintExpression ...}
        static object ProvideValue(string strMarkup, Stack<object> stkParents)
        {
            string strBody = strMarkup.Trim().Substring(1, strMarkup.Trim().Length - 2).Trim();
            int intSpace = strBody.IndexOfAny(new[] { ' ', '\r', '\n', '\t' });
            string strType = intSpace < 0 ? strBody : strBody.Substring(0, intSpace);
            var lstArguments = SplitArguments(intSpace < 0 ? "" : strBody.Substring(intSpace + 1));
            if (strType == "StaticResource")
            {
                string strKey = lstArguments[0];
                foreach (var objParent in stkParents)
                {
                    if (objParent is Element elParent && elParent.Resources.TryGetValue(strKey, out var objResource))
                    {
                        return objResource;
                    }
                }
                return Application.Current.Resources[strKey];
            }
            object objExtension = strType == "Binding" ? new Binding() : Activator.CreateInstance(ResolveType(XName.Get(strType, FormsNamespace)));
            foreach (string strArgument in lstArguments)
            {
                int intEquals = strArgument.IndexOf('=');
                if (intEquals < 0)
                {
                    ((Binding)objExtension).Path = strArgument;
                    continue;
                }
                string strValue = strArgument.Substring(intEquals + 1).Trim();
                object objValue = strValue.StartsWith("{") ? ProvideValue(strValue, stkParents) : strValue;
                SetProperty(objExtension, strArgument.Substring(0, intEquals).Trim(), objValue);
            }
            // Any extension other than Binding is returned as the object itself, and its
            // ProvideValue is never called, unlike Xamarin.Forms, which sets the property to what
            // ProvideValue returns.
            return objExtension;
        }

        /// <summary>
        /// Only braces are tracked, so "A, B={x, y}" gives two arguments. Single quotes are not
        /// tracked, so a comma inside a quoted value splits it, unlike Xamarin.Forms.
        /// </summary>
        static List<string> SplitArguments(string strArguments)
        {
            var lstArguments = new List<string>();
            int intDepth = 0, intStart = 0;
            for (int i = 0; i <= strArguments.Length; i++)
            {
                if (i == strArguments.Length || (strArguments[i] == ',' && intDepth == 0))
                {
                    string strArgument = strArguments.Substring(intStart, i - intStart).Trim();
                    if (strArgument.Length > 0)
                    {
                        lstArguments.Add(strArgument);
                    }
                    intStart = i + 1;
                }
                else if (strArguments[i] == '{')
                {
                    intDepth++;
                }
                else if (strArguments[i] == '}')
                {
                    intDepth--;
                }
            }
            return lstArguments;
        }
    }
}
