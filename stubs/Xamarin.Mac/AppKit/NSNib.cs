// Stand-in for Apple's frameworks (Xamarin.Mac): nib loading. No nib is read for windows and views:
// loading one makes the plain object the nib held, fills every [Outlet] property of the owner (and
// of the objects it makes) with a new instance of the declared type, puts the views among the
// subviews, and calls AwakeFromNib as a loaded nib would. Where the app ships a subset of the nib as
// <NibName>.xib in its resources, the outlets it names get the custom class, frame and button type
// it gives them, sit in the views it puts them in (e.g. a scroll view's clip view) and, for a table
// view, get its columns and the prototype cell views that MakeView makes by identifier (for a
// collection view, its item prototype, whose view MakeView makes). The main menu is read from the
// subset of MainMenu.xib that the app ships in its resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	static class Nib
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The type of the most derived property of that name (e.g. a controller's "new MyWindow Window").
		internal static Type DeclaredType (Type type, string property, Type baseType)
		{
			for (var t = type; t != null; t = t.BaseType) {
				var p = t.GetProperty (property, Members);
				if (p != null && baseType.IsAssignableFrom (p.PropertyType))
					return p.PropertyType;
			}
			return baseType;
		}

		// Makes an object as a nib does: with the constructor that takes a coder or a handle, else a plain one.
		internal static object Create (Type type)
		{
			if (type.IsAbstract || type.IsInterface || !typeof (NSObject).IsAssignableFrom (type))
				return null;
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var coder = type.GetConstructor (flags, null, new [] { typeof (NSCoder) }, null);
			if (coder != null && coder.GetCustomAttribute<ExportAttribute> () != null)
				return coder.Invoke (new object [] { new NSCoder () });
			var handle = type.GetConstructor (flags, null, new [] { typeof (IntPtr) }, null);
			if (handle != null)
				return handle.Invoke (new object [] { IntPtr.Zero });
			var plain = type.GetConstructor (flags, null, Type.EmptyTypes, null);
			return plain == null ? null : plain.Invoke (null);
		}

		// Fills the outlets of the owner and of the nib's root object, then wakes them all.
		internal static void Load (NSObject owner, NSObject root, NSView rootView, Xib xib = null)
		{
			var made = new List<NSObject> ();
			FillOutlets (owner, rootView, made, new HashSet<Type> { owner.GetType () }, xib, xib == null ? null : xib.Owner);
			if (root != null && root != owner) {
				FillOutlets (root, rootView, made, new HashSet<Type> { root.GetType () }, xib, xib == null ? null : xib.Root);
				made.Add (root);
			}
			foreach (var o in made)
				o.AwakeFromNib ();
			owner.AwakeFromNib ();
		}

		// connections: the xib's element whose outlets name the target's; each outlet's object gets the
		// custom class that the xib gives it and what else the xib holds of it.
		static void FillOutlets (object target, NSView parentView, List<NSObject> made, HashSet<Type> chain, Xib xib = null, XElement connections = null)
		{
			var elements = xib == null ? null : xib.OutletDestinations (connections);
			for (var t = target.GetType (); t != null && t.Assembly != typeof (Nib).Assembly; t = t.BaseType) {
				foreach (var p in t.GetProperties (Members)) {
					var outlet = p.GetCustomAttribute<OutletAttribute> ();
					if (outlet == null || !p.CanWrite || !p.CanRead || p.GetValue (target) != null)
						continue;
					XElement element = null;
					if (elements != null)
						elements.TryGetValue (outlet.Selector ?? p.Name, out element);
					var type = Xib.ClassOf (element, p.DeclaringType.Assembly);
					if (type == null || !p.PropertyType.IsAssignableFrom (type))
						type = p.PropertyType;
					var o = (element == null ? null : xib.Made (element)) ?? Create (type) as NSObject;
					if (o == null)
						continue;
					p.SetValue (target, o);
					var view = o as NSView;
					var outer = element == null ? view : xib.Apply (o, element, p.DeclaringType.Assembly) as NSView;
					var parent = target as NSView ?? parentView;
					if (outer != null && parent != null && outer.Superview == null)
						parent.AddSubview (outer);
					if (chain.Add (o.GetType ())) {
						FillOutlets (o, view ?? parentView, made, chain);
						chain.Remove (o.GetType ());
					}
					made.Add (o);
				}
			}
		}

		// Reads the main menu from MainMenu.xib in the main bundle's resources and connects the
		// delegate's outlets that the xib names. Returns null when the app ships no such nib.
		internal static NSMenu LoadMainMenu (NSApplicationDelegate appDelegate)
		{
			var path = NSBundle.MainBundle.PathForResource ("MainMenu", "xib");
			if (path == null)
				return null;
			var objects = XDocument.Load (path).Root.Element ("objects");
			var byId = new Dictionary<string, object> ();
			string delegateId = null;
			foreach (var o in objects.Elements ("customObject"))
				if (appDelegate != null && (string)o.Attribute ("customClass") == appDelegate.GetType ().Name)
					byId [delegateId = (string)o.Attribute ("id")] = appDelegate;
			var menus = objects.Elements ("menu").Select (m => ReadMenu (m, byId)).ToList ();
			foreach (var e in objects.Descendants ("action")) {
				var item = byId [(string)e.Parent.Parent.Attribute ("id")] as NSMenuItem;
				object target;
				item.Action = new Selector ((string)e.Attribute ("selector"));
				if (byId.TryGetValue ((string)e.Attribute ("target") ?? string.Empty, out target))
					item.Target = target as NSObject;
			}
			if (delegateId != null) {
				var owner = objects.Elements ("customObject").First (o => (string)o.Attribute ("id") == delegateId);
				foreach (var outlet in owner.Descendants ("outlet"))
					SetOutlet (appDelegate, (string)outlet.Attribute ("property"), byId [(string)outlet.Attribute ("destination")]);
			}
			return menus.FirstOrDefault ();
		}

		static NSMenu ReadMenu (XElement e, Dictionary<string, object> byId)
		{
			var menu = new NSMenu ((string)e.Attribute ("title") ?? string.Empty);
			byId [(string)e.Attribute ("id")] = menu;
			foreach (var i in e.Element ("items").Elements ("menuItem")) {
				var item = (string)i.Attribute ("isSeparatorItem") == "YES" ? NSMenuItem.SeparatorItem : new NSMenuItem ((string)i.Attribute ("title") ?? string.Empty, (string)i.Attribute ("keyEquivalent") ?? string.Empty);
				item.Tag = (int?)i.Attribute ("tag") ?? 0;
				item.Identifier = (string)i.Attribute ("identifier");
				item.Hidden = (string)i.Attribute ("hidden") == "YES";
				byId [(string)i.Attribute ("id")] = item;
				var sub = i.Element ("menu");
				if (sub != null)
					item.Submenu = ReadMenu (sub, byId);
				menu.AddItem (item);
			}
			return menu;
		}

		static void SetOutlet (object owner, string name, object value)
		{
			for (var t = owner.GetType (); t != null; t = t.BaseType) {
				var p = t.GetProperties (Members).FirstOrDefault (q => {
					var outlet = q.GetCustomAttribute<OutletAttribute> ();
					return outlet != null && (outlet.Selector ?? q.Name) == name;
				});
				if (p != null) {
					p.SetValue (owner, value);
					return;
				}
			}
		}
	}

	// The subset of a nib that the app ships as <NibName>.xib in the main bundle's resources, as
	// Interface Builder writes it: the File's Owner (id -2) and the objects its outlets name, each
	// with the customClass of the app's class that the nib makes.
	sealed class Xib
	{
		readonly Dictionary<string, XElement> byId = new Dictionary<string, XElement> ();
		readonly Dictionary<XElement, NSObject> made = new Dictionary<XElement, NSObject> ();

		Xib (XDocument document)
		{
			foreach (var e in document.Descendants ().Where (d => d.Attribute ("id") != null && d.Name != "outlet" && d.Name != "action"))
				byId [(string)e.Attribute ("id")] = e;
		}

		// Null when no nib name is given or the app ships no such xib.
		internal static Xib Read (string nibName)
		{
			var path = string.IsNullOrEmpty (nibName) ? null : NSBundle.MainBundle.PathForResource (nibName, "xib");
			return path == null ? null : new Xib (XDocument.Load (path));
		}

		internal XElement Owner { get { return Element ("-2"); } }

		// The object that the owner's "window" or "view" outlet names: the nib's root object.
		internal XElement Root { get { return Destination (Owner, "window") ?? Destination (Owner, "view"); } }

		XElement Element (string id)
		{
			XElement e;
			return id != null && byId.TryGetValue (id, out e) ? e : null;
		}

		XElement Destination (XElement e, string property)
		{
			var outlet = e == null ? null : e.Elements ("connections").Elements ("outlet").FirstOrDefault (o => (string)o.Attribute ("property") == property);
			return outlet == null ? null : Element ((string)outlet.Attribute ("destination"));
		}

		// The class of the root object when the xib gives one that fits the declared type.
		internal Type RootClass (Type declared, Assembly assembly)
		{
			var type = ClassOf (Root, assembly);
			return type != null && declared.IsAssignableFrom (type) ? type : declared;
		}

		// The class that the xib gives the window's content view, if any.
		internal Type ContentViewClass (Assembly assembly)
		{
			return Root == null ? null : ClassOf (Root.Elements ("view").FirstOrDefault (v => (string)v.Attribute ("key") == "contentView"), assembly);
		}

		// Outlet name → the xib's object that it names.
		internal Dictionary<string, XElement> OutletDestinations (XElement e)
		{
			var elements = new Dictionary<string, XElement> ();
			if (e == null)
				return elements;
			foreach (var outlet in e.Elements ("connections").Elements ("outlet")) {
				var destination = Element ((string)outlet.Attribute ("destination"));
				if (destination != null)
					elements [(string)outlet.Attribute ("property")] = destination;
			}
			return elements;
		}

		// The object made for the element in this load, if any (e.g. a scroll view made around its
		// table before its own outlet is filled).
		internal NSObject Made (XElement e)
		{
			NSObject o;
			return made.TryGetValue (e, out o) ? o : null;
		}

		// Gives the object what its element holds: its frame, the views it sits in (e.g. a text view in
		// its scroll view's clip view), for a table view its columns and the prototype cell views of
		// each, made anew by MakeView with their identifier, and for a collection view its item
		// prototype. Returns the outermost of those views.
		internal NSObject Apply (NSObject o, XElement e, Assembly assembly)
		{
			if (made.ContainsKey (e))
				return Enclose (o, e, assembly);
			made [e] = o;
			SetFrame (o as NSView, e);
			SetButtonType (o as NSButton, e);
			var table = o as NSTableView;
			foreach (var column in table == null ? Enumerable.Empty<XElement> () : e.Elements ("tableColumns").Elements ("tableColumn")) {
				table.AddColumn (new NSTableColumn ((string)column.Attribute ("identifier")));
				foreach (var cell in column.Elements ("prototypeCellViews").Elements ()) {
					var prototype = cell;
					table.Prototypes [(string)cell.Attribute ("identifier")] = () => MakeView (prototype, assembly);
				}
			}
			// A collection view's item prototype, whose view each copy makes anew.
			var tile = o is NSCollectionView ? Destination (Destination (e, "itemPrototype"), "view") : null;
			if (tile != null)
				((NSCollectionView)o).ItemPrototype = new NSCollectionViewItem { MakeView = () => MakeView (tile, assembly) };
			return Enclose (o, e, assembly);
		}

		static void SetFrame (NSView view, XElement e)
		{
			var frame = e.Elements ("rect").FirstOrDefault (r => (string)r.Attribute ("key") == "frame");
			if (view != null && frame != null)
				view.Frame = new CGRect ((double?)frame.Attribute ("x") ?? 0, (double?)frame.Attribute ("y") ?? 0, (double?)frame.Attribute ("width") ?? 0, (double?)frame.Attribute ("height") ?? 0);
		}

		// A button's type as Interface Builder writes its cell: a check box or radio button by the cell's
		// type, a toggle by the contents it changes with its state, a push-on-push-off button by the
		// background. Any other button stays momentary.
		static void SetButtonType (NSButton button, XElement e)
		{
			var cell = button == null ? null : e.Element ("buttonCell");
			if (cell == null)
				return;
			var behavior = cell.Element ("behavior");
			if ((string)cell.Attribute ("type") == "check")
				button.SetButtonType (NSButtonType.Switch);
			else if ((string)cell.Attribute ("type") == "radio")
				button.SetButtonType (NSButtonType.Radio);
			else if (behavior != null && (string)behavior.Attribute ("changeContents") == "YES")
				button.SetButtonType (NSButtonType.Toggle);
			else if (behavior != null && (string)behavior.Attribute ("changeBackground") == "YES")
				button.SetButtonType (NSButtonType.PushOnPushOff);
		}

		// Puts the object in the view that holds its element (its subviews' owner, or the scroll view
		// whose content view it is), made when not made yet, and so on outwards; returns the outermost.
		NSObject Enclose (NSObject o, XElement e, Assembly assembly)
		{
			var parent = e.Parent.Name == "subviews" ? e.Parent.Parent : e.Parent;
			Type type;
			if (!(o is NSView) || ((NSView)o).Superview != null || parent == null || !ViewClasses.TryGetValue (parent.Name.LocalName, out type))
				return o;
			var outer = Made (parent) as NSView;
			var isNew = outer == null;
			if (isNew)
				made [parent] = outer = NewView (parent, type, assembly);
			outer.AddSubview ((NSView)o);
			if (outer is NSClipView)
				((NSClipView)outer).DocumentView = (NSView)o;
			if (outer is NSScrollView && o is NSClipView)
				((NSScrollView)outer).ContentView = (NSClipView)o;
			return isNew ? Enclose (outer, parent, assembly) : o;
		}

		// A view as the element holds it, with its identifier, frame and subviews; its class is the
		// custom class given, else AppKit's class of the element.
		static NSView MakeView (XElement e, Assembly assembly)
		{
			Type type;
			if (!ViewClasses.TryGetValue (e.Name.LocalName, out type))
				type = typeof (NSView);
			var view = NewView (e, type, assembly);
			var subviews = new Dictionary<string, NSView> ();
			foreach (var subview in e.Elements ("subviews").Elements ())
				view.AddSubview (subviews [(string)subview.Attribute ("id") ?? string.Empty] = MakeView (subview, assembly));
			// A cell view's text field and image view, as its outlets name them among its subviews.
			var cell = view as NSTableCellView;
			foreach (var outlet in cell == null ? Enumerable.Empty<XElement> () : e.Elements ("connections").Elements ("outlet")) {
				NSView subview;
				subviews.TryGetValue ((string)outlet.Attribute ("destination"), out subview);
				if ((string)outlet.Attribute ("property") == "textField")
					cell.TextField = subview as NSTextField;
				else if ((string)outlet.Attribute ("property") == "imageView")
					cell.ImageView = subview as NSImageView;
			}
			return view;
		}

		// A view of the custom class that the element gives, else of the type, with its identifier and frame.
		static NSView NewView (XElement e, Type type, Assembly assembly)
		{
			var view = (NSView)Nib.Create (ClassOf (e, assembly) ?? type);
			view.Identifier = (string)e.Attribute ("identifier");
			SetFrame (view, e);
			SetButtonType (view as NSButton, e);
			return view;
		}

		static readonly Dictionary<string, Type> ViewClasses = new Dictionary<string, Type> {
			{ "tableCellView", typeof (NSTableCellView) },
			{ "textField", typeof (NSTextField) },
			{ "imageView", typeof (NSImageView) },
			{ "button", typeof (NSButton) },
			{ "progressIndicator", typeof (NSProgressIndicator) },
			{ "customView", typeof (NSView) },
			{ "scrollView", typeof (NSScrollView) },
			{ "clipView", typeof (NSClipView) },
		};

		// The app's class of that customClass: by its [Register] name, else by its own name.
		internal static Type ClassOf (XElement e, Assembly assembly)
		{
			var name = e == null ? null : (string)e.Attribute ("customClass");
			if (name == null)
				return null;
			var types = assembly.GetTypes ();
			return types.FirstOrDefault (t => t.GetCustomAttributes (typeof (RegisterAttribute), false).Cast<RegisterAttribute> ().Any (r => r.Name == name))
				?? types.FirstOrDefault (t => t.Name == name);
		}
	}
}
