// The "StarterLevel" scene: the login screen (Login, LoginController and its inspector fields,
// LanguageSelection) under a UIRoot, with the controls' event wiring.
using UnityEngine;

public static class StarterLevelScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        root.AddComponent<Login>().mRoot = root;

        GameObject scroll = global::Build.Child(root, "Scroll", typeof(UIPanel), typeof(UIScrollView), typeof(UICenterOnChild));
        LoginController c = scroll.AddComponent<LoginController>();
        c.Scroll = scroll.GetComponent<UIScrollView>();

        c.Login = global::Build.Child(scroll, "Login");
        c.InputFieldLoginAccount = Input(c.Login, "InputAccount");
        c.InputFieldLoginPassword = Input(c.Login, "InputPassword");
        c.InputFieldLoginAccount.GetComponent<UIEventListener>().onSelect = c.OnLoginName;
        c.InputFieldLoginPassword.GetComponent<UIEventListener>().onSelect = c.OnLoginPassword;
        c.ToggleMemorizeAccount = global::Build.Add<UIToggle>(c.Login, "ToggleMemorizeAccount");
        c.ToggleMemorizeAccount.onChange.Add(new EventDelegate(c, "OnToggleMemorizeAccount"));
        c.ButtonLogin = global::Build.Button(c.Login, "ButtonLogin", c, "OnButtonLogin");
        global::Build.Button(c.Login, "ButtonCreate", c, "OnButtonScrollCreate");
        c.ErrorLoginName = Hidden(c.Login, "ErrorLoginName", true);
        c.ErrorLoginPassword = Hidden(c.Login, "ErrorLoginPassword", true);

        c.Create = global::Build.Child(scroll, "Create");
        c.InputFieldCreateAccount = Input(c.Create, "InputAccount");
        c.InputFieldCreatePassword = Input(c.Create, "InputPassword");
        c.InputConfirmed = Input(c.Create, "InputConfirmed");
        global::Build.Button(c.Create, "ButtonCreate", c, "OnButtonCreate");
        global::Build.Button(c.Create, "ButtonLogin", c, "OnButtonScrollLogin");
        c.ErrorName = Hidden(c.Create, "ErrorName", true);
        c.ErrorPassword = Hidden(c.Create, "ErrorPassword", true);
        c.ErrorPasswordConfirmed = Hidden(c.Create, "ErrorPasswordConfirmed", true);
        c.TickName = Hidden(c.Create, "TickName", false);
        c.TickPassword = Hidden(c.Create, "TickPassword", false);
        c.TickPasswordConfirmed = Hidden(c.Create, "TickPasswordConfirmed", false);
        c.mTips = global::Build.Child(c.Create, "Tips", typeof(TweenPosition));
        global::Build.Label(c.mTips, "Label");
        foreach (string name in new[] { "One", "Two", "Three" })
        {
            global::Build.Add<UISprite>(c.mTips, name);
        }

        // The popup's items as the scene holds them: the language of the game's texts (its own strings are
        // Chinese; TextData is one table, whatever the language). Nothing fills Localization.knownLanguages,
        // so LanguageSelection keeps them.
        global::Build.Child(root, "Language", typeof(UIPopupList), typeof(LanguageSelection)).GetComponent<UIPopupList>().items.Add("Chinese");
    }

    // An input with its child "Label" and a UIEventListener for its select handler.
    static UIInput Input(GameObject parent, string name)
    {
        UIInput input = global::Build.Add<UIInput>(parent, name);
        input.label = global::Build.Label(input.gameObject, "Label");
        input.gameObject.AddComponent<UIEventListener>();
        return input;
    }

    // An object that starts inactive, with a child "Label" if it shows a message.
    static GameObject Hidden(GameObject parent, string name, bool label)
    {
        GameObject go = global::Build.Child(parent, name);
        if (label)
        {
            global::Build.Label(go, "Label");
        }
        go.SetActive(false);
        return go;
    }
}
