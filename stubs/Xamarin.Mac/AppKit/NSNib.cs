// Stand-in for Apple's frameworks (Xamarin.Mac): nib loading. No nib is read for windows and views:
// loading one makes the plain object the nib held, fills every [Outlet] property of the owner (and
// of the objects it makes) with a new instance of the declared type, puts the views among the
// subviews, and calls AwakeFromNib as a loaded nib would. Where the app ships a subset of the nib as
// <NibName>.xib in its resources, the outlets it names get the custom class it gives them. The main
// menu is read from the subset of MainMenu.xib that the app ships in its resources.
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
			var assembly = owner.GetType ().Assembly;
			FillOutlets (owner, rootView, made, new HashSet<Type> { owner.GetType () }, xib == null ? null : xib.OutletClasses (xib.Owner, assembly));
			if (root != null && root != owner) {
				FillOutlets (root, rootView, made, new HashSet<Type> { root.GetType () }, xib == null ? null : xib.OutletClasses (xib.Root, assembly));
				made.Add (root);
			}
			foreach (var o in made)
				o.AwakeFromNib ();
			owner.AwakeFromNib ();
		}

		// classes: the custom class that the xib gives an outlet, by the outlet's name (may be null).
		static void FillOutlets (object target, NSView parentView, List<NSObject> made, HashSet<Type> chain, Dictionary<string, Type> classes = null)
		{
			for (var t = target.GetType (); t != null && t.Assembly != typeof (Nib).Assembly; t = t.BaseType) {
				foreach (var p in t.GetProperties (Members)) {
					var outlet = p.GetCustomAttribute<OutletAttribute> ();
					if (outlet == null || !p.CanWrite || !p.CanRead || p.GetValue (target) != null)
						continue;
					Type type;
					if (classes == null || !classes.TryGetValue (outlet.Selector ?? p.Name, out type) || !p.PropertyType.IsAssignableFrom (type))
						type = p.PropertyType;
					var o = Create (type) as NSObject;
					if (o == null)
						continue;
					p.SetValue (target, o);
					var view = o as NSView;
					var parent = target as NSView ?? parentView;
					if (view != null && parent != null && view.Superview == null)
						parent.AddSubview (view);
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

		// Outlet name → the class that the xib gives its destination.
		internal Dictionary<string, Type> OutletClasses (XElement e, Assembly assembly)
		{
			var classes = new Dictionary<string, Type> ();
			if (e == null)
				return classes;
			foreach (var outlet in e.Elements ("connections").Elements ("outlet")) {
				var type = ClassOf (Element ((string)outlet.Attribute ("destination")), assembly);
				if (type != null)
					classes [(string)outlet.Attribute ("property")] = type;
			}
			return classes;
		}

		// The app's class of that customClass: by its [Register] name, else by its own name.
		static Type ClassOf (XElement e, Assembly assembly)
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
