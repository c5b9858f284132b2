using Xamarin.Forms;

namespace StoreApp.Forms.Extensions
{
    public static class DataTriggerExtensions
    {
        /// <summary>
        /// A converter parameter is no binding: whenever the element's binding context changes, each of its data triggers
        /// is built anew with that context as its converter parameter, so a trigger compares with the element's own item.
        /// </summary>
        public static void PassBindingContextToDataTriggers(this VisualElement element)
        {
            element.BindingContextChanged += (sender, e) =>
            {
                for (var i = 0; i < element.Triggers.Count; i++)
                {
                    if (element.Triggers[i] is DataTrigger trigger)
                    {
                        var copy = WithConverterParameter(trigger, element.BindingContext);
                        element.Triggers.RemoveAt(i);
                        element.Triggers.Insert(i, copy);
                    }
                }
            };
        }

        private static DataTrigger WithConverterParameter(DataTrigger trigger, object parameter)
        {
            var binding = (Binding)trigger.Binding;
            var copy = new DataTrigger(trigger.TargetType)
            {
                Binding = new Binding(binding.Path, binding.Mode, binding.Converter, parameter, binding.StringFormat, binding.Source),
                Value = trigger.Value,
            };
            foreach (var setter in trigger.Setters)
            {
                copy.Setters.Add(new Setter { Property = setter.Property, Value = setter.Value });
            }
            return copy;
        }
    }
}
