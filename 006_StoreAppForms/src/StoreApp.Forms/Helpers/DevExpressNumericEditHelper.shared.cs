/*
 * Uses reflection to force a NumericEdit's internal manager to the invariant culture and its
 * decimal separator. SetControlDecimalSeparator reads the non-public Manager property and hands
 * the value to SetNumericEditManagerDecimalSeparator. That method writes a private culture field
 * and the public DecimalSeparator and DecimalSeparatorChar properties. The reflection handles sit
 * in static fields shared by every call, and each write is guarded, so a member that is missing or
 * fails to update is skipped and the others are still set.
 */
using System;
using System.Globalization;
using System.Reflection;
using DevExpress.XamarinForms.Editors;

namespace StoreApp.Forms.Helpers
{
    /// <summary>
    /// Some helpers to make DevExpress XF NumericEdit working well in the App context
    /// </summary>
    public static class DevExpressNumericEditHelpers
    {
        #region Hack NumericEdit culture handling as they don't work well!

        /// <summary>
        /// Cached reflection handles. Null means not looked up yet or not found, and a member that
        /// is not found is looked up again on the next call. Handles are found against the manager
        /// type of the first call that finds them.
        /// </summary>
        private static PropertyInfo _NumericEdit_Manager_Property = null;
        private static FieldInfo _NumericEditManager_culture_Field = null;
        private static PropertyInfo _NumericEditManager_DecimalSeparator_Property = null;
        private static PropertyInfo _NumericEditManager_DecimalSeparatorChar_Property = null;

        /// <summary>
        /// Forces the invariant culture and its decimal separator onto a NumericEdit manager.
        /// </summary>
        /// <param name="managerValue">manager instance to update</param>
        /// <param name="managerType">type of the manager instance</param>
        public static void SetNumericEditManagerDecimalSeparator(object managerValue, System.Type managerType)
        {
            if (managerValue == null)
            {
                throw new ArgumentNullException(nameof(managerValue));
            }

            if (managerType == null)
            {
                throw new ArgumentNullException(nameof(managerType));
            }

            var culture = System.Globalization.CultureInfo.InvariantCulture;
            // The invariant culture uses "." as its decimal separator; its first character is also
            // stored for the char-typed property.
            var decimalSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            var decimalSeparatorChar = decimalSeparator[0];

            if (_NumericEditManager_culture_Field == null)
            {
                // DeclaredOnly means members inherited from a base type are not found, and the
                // handle stays null.
                _NumericEditManager_culture_Field = managerType.GetField("culture", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            // Any exception is swallowed so the separator properties below are still attempted.
            try
            {
                _NumericEditManager_culture_Field?.SetValue(managerValue, culture);
            }
            catch (Exception ex)
            {
            }
            if (_NumericEditManager_DecimalSeparator_Property == null)
            {
                _NumericEditManager_DecimalSeparator_Property = managerType.GetProperty("DecimalSeparator", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            try
            {
                _NumericEditManager_DecimalSeparator_Property?.SetValue(managerValue, decimalSeparator);
            }
            catch (Exception ex)
            {
            }
            if (_NumericEditManager_DecimalSeparatorChar_Property == null)
            {
                _NumericEditManager_DecimalSeparatorChar_Property = managerType.GetProperty("DecimalSeparatorChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            try
            {
                _NumericEditManager_DecimalSeparatorChar_Property?.SetValue(managerValue, decimalSeparatorChar);
            }
            catch (Exception ex)
            {
            }
        }

        internal static void SetControlDecimalSeparator(this NumericEdit virtualNumericEdit)
        {
            // Finds the non-public Manager property once and reuses it from then on.
            var managerProp = _NumericEdit_Manager_Property ?? (_NumericEdit_Manager_Property = typeof(NumericEdit).GetProperty("Manager", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            var managerValue = managerProp?.GetValue(virtualNumericEdit);
            // With no manager or no Manager property, the control is left unchanged.
            if (managerValue == null) return;
            var managerType = managerValue.GetType();
            if (managerType == null) return;
            SetNumericEditManagerDecimalSeparator(managerValue, managerType);
        }
        #endregion
    }
}
