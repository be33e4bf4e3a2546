// Stand-in for Acr.UserDialogs' enums InputType and ToastPosition (package Acr.UserDialogs).
namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Email,
        Name,
        Password,
        Phone
    }

    public enum ToastPosition
    {
        Bottom,
        Top
    }
}
