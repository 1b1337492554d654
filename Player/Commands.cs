// The typed commands that stand for the player's hands and eyes: click, press, hold, slide, release, drag, axis, type, key, look, quit.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Commands
{
    // Runs one command line and returns what it prints ("" for nothing).
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "":
                return "";
            case "click":
                return Touch(rest, go => go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver));
            case "press":
                // Pressed during one frame, then released (if the object is still there).
                return Touch(rest, go =>
                {
                    go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                    Engine.Step(0f);
                    go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                });
            case "type":
                // Into a UIInput; on a UIPopupList, chooses the item with that text.
                string[] parts = rest.Split(' ', 2);
                string text = parts.Length > 1 ? parts[1] : "";
                GameObject typed = Find(parts[0]);
                UIPopupList popup = typed == null ? null : typed.GetComponent<UIPopupList>();
                if (popup != null && !popup.items.Contains(text))
                {
                    return "no item " + text + " in " + parts[0];
                }
                return Touch(parts[0], go =>
                {
                    if (popup != null)
                    {
                        popup.value = text;
                        return;
                    }
                    go.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
                    go.GetComponent<UIInput>().value = text;
                    go.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
                });
            case "key":
                KeyCode key;
                if (!Enum.TryParse(rest, true, out key))
                {
                    return "unknown key: " + rest;
                }
                Input.SetKeyDown(key);
                return "";
            case "hold":
                // Pressed and kept down until "release"; "slide V" drags the slider the touch is on to V (0-1).
                return Touch(rest, go => go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver));
            case "slide":
                float value;
                UIProgressBar bar = UICamera.currentTouch == null ? null : NGUITools.FindInParents<UIProgressBar>(UICamera.currentTouch.current);
                if (bar == null || !float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return "nothing to slide";
                }
                bar.value = value;
                return "";
            case "release":
                GameObject held = UICamera.currentTouch == null ? null : UICamera.currentTouch.pressed;
                if (held == null)
                {
                    return "nothing held";
                }
                UICamera.currentTouch.pressed = null;
                held.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                return "";
            case "drag":
                // "drag PATH DX DY": one drag of the touch on the object by (DX, DY) pixels (wiping).
                string[] drag = rest.Split(' ');
                float dx, dy;
                if (drag.Length < 3 || !float.TryParse(drag[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dx)
                    || !float.TryParse(drag[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dy))
                {
                    return "usage: drag PATH DX DY";
                }
                return Touch(drag[0], go => go.SendMessage("OnDrag", new Vector2(dx, dy), SendMessageOptions.DontRequireReceiver));
            case "axis":
                // "axis NAME V": the axis (Horizontal, Vertical) stays at V (-1 to 1) until set again.
                string[] axis = rest.Split(' ');
                if (axis.Length < 2 || !float.TryParse(axis[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return "usage: axis NAME VALUE";
                }
                Input.SetAxis(axis[0], value);
                return "";
            case "look":
                return Look(rest);
            case "quit":
                Application.Quit();
                return "";
        }
        return "unknown command: " + words[0];
    }

    // The object's name and its parents' names from the root, joined by '/'.
    public static string PathOf(GameObject go)
    {
        string path = NameOf(go.transform);
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            path = NameOf(t) + "/" + path;
        }
        return path;
    }

    // The name; a later child of the same parent with the same name (copies of a template) gets
    // "#2", "#3", ... in child order.
    static string NameOf(Transform t)
    {
        int same = 1;
        for (int i = 0; t.parent != null && t.parent.GetChild(i) != t; ++i)
        {
            same += t.parent.GetChild(i).gameObject.name == t.gameObject.name ? 1 : 0;
        }
        return same > 1 ? t.gameObject.name + "#" + same : t.gameObject.name;
    }

    // The first active object with this path, or null.
    public static GameObject Find(string path)
    {
        foreach (GameObject go in Engine.AllObjects)
        {
            if (go.activeInHierarchy && PathOf(go) == path)
            {
                return go;
            }
        }
        return null;
    }

    // Every active label's path and text (a popup list's: its chosen item), one per line; "look PATH":
    // only those at or under PATH, with its active sprites as "[spriteName]" (icons, ticks and locks).
    static string Look(string under)
    {
        List<string> lines = new List<string>();
        foreach (GameObject go in Engine.AllObjects)
        {
            UILabel label = go.GetComponent<UILabel>();
            UISprite sprite = go.GetComponent<UISprite>();
            UIPopupList popup = go.GetComponent<UIPopupList>();
            string path = go.activeInHierarchy ? PathOf(go) : null;
            if (path == null || (under != "" && path != under && !path.StartsWith(under + "/")))
            {
                continue;
            }
            if (label != null && label.enabled)
            {
                lines.Add(path + ": " + label.text);
            }
            if (popup != null)
            {
                lines.Add(path + ": " + popup.value);
            }
            if (sprite != null && sprite.enabled && under != "")
            {
                lines.Add(path + ": [" + sprite.spriteName + "]");
            }
        }
        return string.Join("\n", lines);
    }

    // Delivers a touch to the object, as NGUI's camera would: current camera and touch set first.
    static string Touch(string path, Action<GameObject> deliver)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "no active object " + path;
        }
        Collider collider = go.GetComponent<Collider>();
        if (collider != null && !collider.enabled)
        {
            // A real touch goes through colliders only.
            return "collider disabled: " + path;
        }
        foreach (GameObject o in Engine.AllObjects)
        {
            UICamera camera = o.GetComponent<UICamera>();
            if (camera != null && o.activeInHierarchy)
            {
                UICamera.current = camera;
                break;
            }
        }
        UICamera.currentTouch = new UICamera.MouseOrTouch { current = go, pressed = go };
        deliver(go);
        return "";
    }
}
