/*
 * Holds, for each view, the delegates that copy a value between the view and the model and that
 * decide its enabled state and visibility, and runs those delegates over a list of entries.
 * ControlMap stores the delegates for one view and changes the view only when the computed state
 * differs from the current one. ControlModelMapper keeps the entries in insertion order. Its
 * model-to-view passes apply enabled state, then visibility, then value for each entry, and its
 * view-to-model pass runs only the value actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using Android.Views;
using Android.Text;

namespace AldeNix.Core.ViewMapper
{

	public class ControlMap<T>: ControlMap where T:View
	{
		public readonly T ViewTyped;
		public ControlMap(T view) : base(view) {
			ViewTyped = view;
		}
	}

	public class ControlMap: IControlMap
	{
		public ControlMap(View v)
		{
			View = v;
		}

		#region IControlMap implementation

		public void MapFromValue ()
		{
			MapFromValueAct.RaiseIfNotNull ();
		}

		public void MapToValue ()
		{
			MapToValueAct.RaiseIfNotNull ();
		}


		#endregion

		#region IControlMap implementation

		public void MapFromEnabled ()
		{
			if (ShouldBeEnabledFunc != null) {
				var shouldBeEnabled = ShouldBeEnabledFunc ();
				// The view is written only when the result differs, so repeated passes leave views
				// that already match untouched.
				if (View.Enabled != shouldBeEnabled) {
					View.Enabled = shouldBeEnabled;
				}
			}
		}

		public void MapFromVisible ()
		{
			if (ShouldHaveVisibilityFunc != null)
			{
				var shouldBeVisible = ShouldHaveVisibilityFunc();
				if (View.Visibility != shouldBeVisible)
				{
					View.Visibility = shouldBeVisible;
				}
			}
		}

		#endregion

		#region IControlMap implementation
		public View View { get; private set; }
		public Func<bool> ShouldBeEnabledFunc {get;set;}
		public Func<ViewStates> ShouldHaveVisibilityFunc {get;set;}
		public Action MapFromValueAct {get;set;}
		public Action MapToValueAct { get; set; }
		#endregion
	}

	public class ControlModelMapper
	{
		readonly List<IControlMap> _maps = new List<IControlMap>();

		public ControlModelMapper ()
		{
		}

		public IEnumerable<IControlMap> Maps {
			get {
				// Returns a copied array, so callers enumerating it are unaffected by later Add or
				// Clear calls.
				return _maps.ToArray ();
			}
		}

		public void Clear(){
			_maps.Clear ();
		}

		public void Add(IControlMap map){
			_maps.Add (map);
		}

		public void MapFromModelAll(){
			foreach (var map in _maps) {
				map.MapFromEnabled ();
				map.MapFromVisible ();
				map.MapFromValue ();
			}
		}

		public void MapFromModelExceptFocusedEditTextValues(){
			foreach (var map in _maps) {
				map.MapFromEnabled ();
				map.MapFromVisible ();
				// Skips the value only for an EditText that currently has focus, so text being
				// typed is not overwritten. Enabled state and visibility are still applied to it.
				if (!map.View.HasFocus || !(map.View is EditText)) {
					map.MapFromValue ();
				}
			}
		}

		public void MapToModelAll(){
			foreach (var map in _maps) {
				map.MapToValue ();
			}
		}
	}
}
