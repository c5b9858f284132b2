// Starts StoreApp's Android head as Android starts it (MainApplication, then the launcher MainActivity), waits until
// the main page is shown and prints the page stack. Alerts are printed by the app as they come. Enter (or the end of
// the input) leaves as a person does: back, answering Yes to the exit prompt. The app reaches its server through the
// proxy setting: http_proxy=http://127.0.0.1:9010.
using System.Collections;
using AndroidHost = Android.App.AndroidHost;
using Xamarin.Forms;

var host = AndroidHost.Launch(typeof(StoreApp.IXVANO.Droid.MainActivity).Assembly);

var shown = Task.Run(async () =>
{
    while (FindMainPage(Application.Current?.MainPage) is not { HasAppeared: true })
        await Task.Delay(50);
});
if (await Task.WhenAny(shown, Task.Delay(TimeSpan.FromSeconds(30))) != shown)
{
    Console.WriteLine("The main page was not shown within 30 s.");
    return 1;
}
// the side menu fills from the server after the page shows
await Task.Delay(TimeSpan.FromSeconds(2));

Console.WriteLine("Page stack:");
Print(Application.Current.MainPage, "", "  ");
foreach (var modal in Application.Current.MainPage.Navigation.ModalStack)
    Print(modal, "modal: ", "  ");
Console.WriteLine("Press Enter to leave (back, and Yes to the app's exit prompt).");
Console.ReadLine();
Page.AnswerNextAlert(true);
await host.PressBack();
return 0;

static Page FindMainPage(Page page) => page switch
{
    FlyoutPage flyout => flyout,
    NavigationPage navigation => FindMainPage(navigation.CurrentPage),
    _ => null
};

static void Print(Page page, string label, string indent)
{
    Console.WriteLine($"{indent}{label}{page.GetType().Name} \"{page.Title}\"");
    indent += "  ";
    switch (page)
    {
        case NavigationPage navigation:
            foreach (var child in navigation.Navigation.NavigationStack)
                Print(child, "", indent);
            break;
        case TabbedPage tabbed:
            foreach (var tab in tabbed.Children)
                Print(tab, ReferenceEquals(tab, tabbed.CurrentPage) ? "tab (selected): " : "tab: ", indent);
            break;
        case FlyoutPage flyout:
            Print(flyout.Flyout, "flyout: ", indent);
            PrintMenu(flyout.Flyout, indent + "    ");
            Print(flyout.Detail, "detail: ", indent);
            break;
    }
}

// the flyout's menu: the items of its bindable layouts (a binding's path read on the view model, as the view would)
// and its buttons with a text
static void PrintMenu(Element element, string indent)
{
    var itemsSource = element.GetValue(BindableLayout.ItemsSourceProperty)
                      ?? (element.GetBinding(BindableLayout.ItemsSourceProperty) is Binding { Path: { } path }
                          ? element.BindingContext?.GetType().GetProperty(path)?.GetValue(element.BindingContext)
                          : null);
    if (itemsSource is IEnumerable items)
        foreach (var item in items)
            Console.WriteLine($"{indent}- {item.GetType().GetProperty("Name")?.GetValue(item) ?? item}");
    if (element is Button { Text.Length: > 0 } button)
        Console.WriteLine($"{indent}- [{button.Text}]");
    foreach (var child in element.LogicalChildren)
        PrintMenu(child, indent);
}
