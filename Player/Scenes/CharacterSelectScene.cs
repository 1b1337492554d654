// The "CharacterSelect" scene: under a UIRoot, CharacterSelect and
// CharacterSelectController with the window: the male and female cards (UIToggles of one group whose
// changes run OnToggle; each with its fly-in, its character and its unchosen view with an idle tween),
// the name input and the confirm button.
using UnityEngine;

public static class CharacterSelectScene
{
    public static void Build()
    {
        GameObject go = global::Build.Child(global::Build.UIRoot(), "CharacterSelect", typeof(CharacterSelect), typeof(CharacterSelectController));
        CharacterSelectController c = go.GetComponent<CharacterSelectController>();
        c.mCharacterSelect = go.GetComponent<CharacterSelect>();
        c.mCharacterSelect.mRoot = go;

        GameObject window = global::Build.Child(go, "Window");
        c.MaleTween = Card(window, "PanelMale", c);
        c.FemaleTween = Card(window, "PanelFemale", c);
        UIInput input = global::Build.Add<UIInput>(window, "InputName");
        input.label = global::Build.Label(input.gameObject, "Label");
        global::Build.Button(window, "ButtonConfirm", c, "OnButtonConfirmed");
    }

    // A card: the toggle with Clicked/FlyIn (inactive), Clicked/Character and Unclicked; returns the
    // unchosen view's idle tween.
    static UITweener Card(GameObject window, string name, CharacterSelectController c)
    {
        UIToggle toggle = global::Build.Add<UIToggle>(window, name);
        toggle.group = 1;
        toggle.onChange.Add(new EventDelegate(c, "OnToggle"));
        GameObject clicked = global::Build.Child(toggle.gameObject, "Clicked");
        GameObject flyIn = global::Build.Child(clicked, "FlyIn", typeof(TweenPosition), typeof(TweenScale));
        flyIn.GetComponent<TweenPosition>().enabled = false;
        flyIn.GetComponent<TweenScale>().enabled = false;
        flyIn.SetActive(false);
        global::Build.Child(clicked, "Character", typeof(TweenScale)).GetComponent<TweenScale>().enabled = false;
        TweenScale idle = global::Build.Child(toggle.gameObject, "Unclicked", typeof(TweenScale)).GetComponent<TweenScale>();
        idle.style = UITweener.Style.PingPong;
        return idle;
    }
}
