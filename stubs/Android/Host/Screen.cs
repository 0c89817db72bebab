// Stands in for the phone's screen and touch on a console: prints the shown page (and an open alert) and performs typed actions on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;

namespace Android.Host
{
    public sealed class Screen
    {
        public const string Help = "actions: <n> or <text> tap | <n>=<text> type | scan <code> | back | <empty> show | quit";

        private readonly Phone _phone;
        private readonly object _lock = new object();
        private List<Target> _targets = new List<Target>();
        private string _shown;
        private int _prints;

        private class Target
        {
            public string Label;
            public Action Tap;
            public Action<string> Type;
        }

        public Screen(Phone phone)
        {
            _phone = phone;
        }

        // the page on screen as text; numbers in [] are what can be touched
        private string Render(out List<Target> targets)
        {
            var text = new StringBuilder();
            targets = new List<Target>();
            var page = _phone.Application?.ShownPage;
            while (page is NavigationPage || page is TabbedPage)
            {
                if (page is TabbedPage tabs)
                {
                    foreach (var tab in tabs.Children.ToList())
                        Add(text, targets, (tab == tabs.CurrentPage ? "tab* " : "tab ") + tab.Title, () => tabs.CurrentPage = tab);
                    page = tabs.CurrentPage;
                }
                else page = ((NavigationPage)page).CurrentPage;
            }
            if (page == null) return "(no page)";
            text.Insert(0, $"=== {page.Title ?? page.GetType().Name} ({page.GetType().Name}) ===\n");
            foreach (var e in page.Descendants().ToList())
            {
                // Invisible elements and everything inside them are left out, but elements
                // scrolled out of view or covered by other views are still listed and touchable,
                // unlike on a real screen.
                if (new[] { e }.Concat(Ancestors(e, page)).OfType<VisualElement>().Any(v => !v.IsVisible)) continue;
                // labels in a row or in something tappable are shown as part of it
                var partOfTarget = new[] { e }.Concat(Ancestors(e, page)).Any(a => a is Cell || a is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                switch (e)
                {
                    case Label label when !partOfTarget && !string.IsNullOrWhiteSpace(label.Text):
                        text.AppendLine("  " + label.Text.Trim());
                        break;
                    case Button button:
                        Add(text, targets, button.Text + Shade(button) + (button.IsEnabled ? "" : " (disabled)"), button.SendClicked);
                        break;
                    case Entry entry:
                        // Typing replaces the whole text and raises Completed at once, where a
                        // real entry changes its text key by key and raises Completed only when
                        // the user finishes with the return key.
                        Add(text, targets, $"entry{(string.IsNullOrEmpty(entry.Placeholder) ? "" : $" \"{entry.Placeholder}\"")}: {entry.Text}", null, v => { entry.Text = v; entry.SendCompleted(); });
                        break;
                    case Cell cell when cell.IsGroupHeader:
                        text.AppendLine("  -- " + Describe(cell));
                        break;
                    case Cell cell when cell.Parent is ListView list:
                        Add(text, targets, "• " + Describe(cell), () => list.SendItemTapped(cell.BindingContext));
                        break;
                    case TapGestureRecognizer tap when tap.Parent is View view:
                        Add(text, targets, "(tap) " + Describe(view) + Shade(view), () => tap.SendTapped(view));
                        break;
                    case WebView web when web.Source is HtmlWebViewSource html:
                        var plain = Regex.Replace(Regex.Replace(html.Html ?? "", "<[^>]*>", " "), @"\s+", " ").Trim();
                        text.AppendLine("  " + (plain.Length > 300 ? plain.Substring(0, 300) + "..." : plain));
                        break;
                    // There is no camera: a scanner view shows only this line, and the scan action
                    // hands the code to its Present method as if the camera had read it.
                    case View view when IsScanning(view):
                        text.AppendLine("  (camera on: scan <code> shows it a code)");
                        break;
                }
            }
            var alert = AlertArguments.Current;
            if (alert != null) // it covers the page: only its buttons can be touched
            {
                targets.Clear();
                text = new StringBuilder(Regex.Replace(text.ToString(), @"(?m)^  \[\d+\] ", "  "));
                text.AppendLine($"! {alert.Title}: {alert.Message}");
                foreach (var button in new[] { alert.Accept, alert.Cancel }.Where(b => b != null))
                    Add(text, targets, button, () => alert.Answer(button));
            }
            return text.ToString();
        }

        private static IEnumerable<Element> Ancestors(Element e, Element page)
        {
            for (var a = e.Parent; a != null && a != page; a = a.Parent) yield return a;
        }

        // the texts a view or cell shows (its labels, text cells, image names)
        private static string Describe(Element e)
        {
            var texts = new[] { e }.Concat(e.Descendants()).Where(d => !new[] { d }.Concat(Ancestors(d, e)).OfType<VisualElement>().Any(v => !v.IsVisible))
                .Select(d => d is Label l ? l.Text : d is TextCell t ? t.Text : d is Image i ? (i.Source as FileImageSource)?.File : null)
                .Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim());
            var joined = string.Join(" | ", texts);
            return joined.Length > 0 ? joined : e.AutomationId ?? e.GetType().Name;
        }

        // a colour of its own, which may be all that tells the chosen one of several
        private static string Shade(VisualElement v)
        {
            var c = v.BackgroundColor;
            return c.IsDefault ? "" : $" #{(int)(c.R * 255):X2}{(int)(c.G * 255):X2}{(int)(c.B * 255):X2}";
        }

        // a scanner view (ZXing's) is the camera's: it has Present(text[, format]) and IsScanning
        private static bool IsScanning(Element e)
            => e.GetType().GetMethod("Present") != null && e.GetType().GetProperty("IsScanning")?.GetValue(e) is true;

        private static void Present(Element scanner, string code)
        {
            var present = scanner.GetType().GetMethod("Present");
            object result;
            try { result = present.Invoke(scanner, present.GetParameters().Select((p, i) => i == 0 ? code : p.DefaultValue).ToArray()); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            if (result == null) throw new InvalidOperationException("the scanner did not read the code");
        }

        private static void Add(StringBuilder text, List<Target> targets, string label, Action tap, Action<string> type = null)
        {
            targets.Add(new Target { Label = label, Tap = tap, Type = type });
            text.AppendLine($"  [{targets.Count}] {label}");
        }

        // performs one typed action; false when the user quits or the app closed
        public bool Do(string line)
        {
            line = (line ?? "quit").Trim();
            if (line == "quit" || line == "q") return false;
            lock (_lock)
            {
                var typed = Regex.Match(line, @"^(\d+)\s*=(.*)$");
                Target target;
                if (line == "") return true;
                if (line == "back") return _phone.Back();
                if (line.StartsWith("scan "))
                {
                    var scanners = _phone.Application.ShownPage.Descendants().Where(IsScanning).ToList();
                    if (scanners.Count == 0) throw new InvalidOperationException("no scanner is open");
                    _phone.Touch(() => scanners.ForEach(s => Present(s, line.Substring(5).Trim())));
                }
                else if (typed.Success && (target = Find(typed.Groups[1].Value))?.Type != null)
                    _phone.Touch(() => target.Type(typed.Groups[2].Value.Trim()));
                else if ((target = Find(line))?.Tap != null)
                    _phone.Touch(target.Tap);
                else throw new InvalidOperationException("nothing to do for \"" + line + "\"; " + Help);
            }
            return true;
        }

        private Target Find(string what)
        {
            if (int.TryParse(what, out var n)) return n >= 1 && n <= _targets.Count ? _targets[n - 1] : null;
            return _targets.FirstOrDefault(t => string.Equals(t.Label, what, StringComparison.OrdinalIgnoreCase))
                ?? _targets.FirstOrDefault(t => t.Label.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // shows the page when it changed (or when asked); returns what is shown
        public string Show(TextWriter output, bool always = false)
        {
            lock (_lock)
            {
                string text = null;
                List<Target> targets = null;
                try { _phone.OnMainThread(() => text = Render(out targets)); }
                catch (Exception) { return _shown; } // the page changed while it was read (background work): shown on the next look
                if (always || text != _shown) { output.WriteLine(text); _prints++; }
                _shown = text;
                _targets = targets;
                return text;
            }
        }

        // the phone in the user's hand: shows the page after each action and whenever background work changes it
        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Help);
            Show(output, true);
            // Instead of redrawing whenever the page changes, the screen is read again every 500
            // ms and printed only when its text differs, so a change that lasts less than that may
            // never be shown.
            using (new Timer(_ => Show(output), null, 500, 500))
            {
                while (true)
                {
                    var line = input.ReadLine();
                    var prints = _prints;
                    try
                    {
                        if (!Do(line)) break;
                    }
                    catch (Exception e)
                    {
                        output.WriteLine("! " + e.Message);
                    }
                    Thread.Sleep(300);
                    Show(output, _prints == prints); // shown anew after each action, unless a change showed it already
                }
            }
        }
    }
}
