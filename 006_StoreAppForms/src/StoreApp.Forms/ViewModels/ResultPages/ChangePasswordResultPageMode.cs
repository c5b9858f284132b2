namespace StoreApp.Forms.ViewModels.ResultPages
{
    /// <summary>
    /// Picks which of the two password flows the result page serves.
    /// </summary>
    public enum ChangePasswordResultPageMode
    {
        /// <summary>The logged-in user changes the password and gives the old one.</summary>
        Change,

        /// <summary>A forgotten password is set anew after the identifier was validated.</summary>
        Reset
    }
}
