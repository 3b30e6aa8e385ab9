/*
 * Looks up widgets by resource ID, wraps each one in a ControlMap and registers it with a shared
 * ControlModelMapper. Editable widgets also get their change event wired, so user edits reach the
 * model at once. Each Add method returns its map, so callers can set further delegates such as the
 * visibility rule. Values are compared before every write in both directions, which stops a
 * model-to-view write that raises a change event from writing the same value back.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Text;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.ViewMapper
{
	public class MappedControlBuilder
	{
		/// <summary>
		/// Exactly one of _activity and _view is set, depending on which constructor was used.
		/// </summary>
		readonly Activity _activity;
		readonly ControlModelMapper _mapper;
	    readonly View _view;

		public MappedControlBuilder (Activity act, ControlModelMapper mapper)
		{
			_activity = act;
			_mapper = mapper;
		}
	    public MappedControlBuilder(View view, ControlModelMapper mapper)
	    {
	        _view = view;
	        _mapper = mapper;
	    }
		void Add (IControlMap map)
		{
			_mapper.Add (map);
		}

		public ControlMap<EditText> AddEditText (int resourceID, Func<string> getFromModel, Action<string> setOnModel, Func<bool> shouldBeEnabledFunc, string placeHolderHint = null)
		{
			EditText editText = FindViewById<EditText>(resourceID);
            ControlMap<EditText> map = new ControlMap<EditText>(editText)
			{
				MapFromValueAct = () => {
					if (editText.Text != getFromModel()) {
						editText.Text = getFromModel ();
					}
				},
				MapToValueAct = () => {
					// Writes to the model only when the text differs from it, so a TextChanged
					// raised by MapFromValueAct setting the model's own text does not write it
					// back.
					if (editText.Text != getFromModel()) {
						setOnModel (editText.Text);
					}
				},
				ShouldBeEnabledFunc = shouldBeEnabledFunc
			};
			// Every text change pushes the text straight to the model, so this field does not wait
			// for MapToModelAll.
			editText.TextChanged += (s, e) => {
				map.MapToValue ();
			};
			// A hint already set on the widget wins. placeHolderHint is applied only when it has
			// non-blank text and the widget's hint is blank.
			if (!string.IsNullOrWhiteSpace (placeHolderHint) && string.IsNullOrWhiteSpace(editText.Hint)) {
				editText.Hint = placeHolderHint;
			}
			Add (map);
			return map;
		} 

        public ControlMap<CheckBox> AddCheckBox(int resourceId, Func<bool> getFromModel, Action<bool> setOnModel)
        {
            var checkBox = FindViewById<CheckBox>(resourceId);
            ControlMap<CheckBox> map = new ControlMap<CheckBox>(checkBox)
			{
				MapFromValueAct = () => {
					if (checkBox.Checked != getFromModel()) {
						checkBox.Checked = getFromModel ();
					}
				},
				MapToValueAct = () => {
					if (checkBox.Checked != getFromModel()) {
						setOnModel (checkBox.Checked);
					}
				},
			};
			checkBox.CheckedChange += (s, e) => {
				map.MapToValue ();
			};

			Add (map);

			return map;
		}


		public ControlMap<RadioGroup> AddRadioGroup (
			int resourceId, 
			Func<bool> getFromModel, 
			Action<bool> setOptions, 
			Action<bool> setOnModel, 
			Func<int,bool> selectionResult)
		{
		    var radioGroup = FindViewById<RadioGroup>(resourceId);
			var map = new ControlMap<RadioGroup> (radioGroup)
			{
				MapFromValueAct = () => {
					// setOptions receives the model value and is what checks the matching button;
					// this map never reads the group's state.
					setOptions(getFromModel());
				},
				MapToValueAct = () => {
				}
			};
			// The view-to-model push happens here rather than in MapToValue. selectionResult turns
			// the checked button ID into a bool, and setOnModel stores that bool.
			radioGroup.CheckedChange += (s, e) => {
				setOnModel (selectionResult (e.CheckedId));
			};
			Add (map);
			return map;
		}

		/// <summary>
		/// TextView and Button maps are one-way: they have no MapToValueAct and no event handler,
		/// so only model-to-view passes change them.
		/// </summary>
		public ControlMap<TextView> AddTextView (int resourceID, Func<string> getFromModel)
		{
		    TextView tv = FindViewById<TextView>(resourceID);
			ControlMap<TextView> map = new ControlMap<TextView>(tv)
			{
				MapFromValueAct = () => {
					if (tv.Text != getFromModel()) {
						tv.Text = getFromModel ();
					}
				}
			};
			Add (map);
			return map;
		} 

		public ControlMap<Button> AddButton (int resourceID, Func<string> getFromModel)
		{
		    Button button = FindViewById<Button>(resourceID);
			ControlMap<Button> map = new ControlMap<Button>(button)
			{
				MapFromValueAct = () => {
					if (button.Text != getFromModel()) {
						button.Text = getFromModel ();
					}
				}
			};
			Add (map);
			return map;
		} 


		public ControlMap<Spinner> AddSpinner<T> (int resourceID, ArrayAdapter<T> adapter, Func<T> getFromModel, Action<T> setOnModel, Func<bool> shouldBeEnabledFunc)
		{
			var spin = FindViewById<Spinner> (resourceID);

			if (adapter != null) {
				spin.Adapter = adapter;
			} else {
				adapter = (ArrayAdapter<T>)spin.Adapter;
			}

			var map = new ControlMap<Spinner> (spin) 
			{
				MapFromValueAct = () => 
				{
					T model = getFromModel ();
					int selectedPosition = spin.SelectedItemPosition;
					// Moves the selection only when the model value differs from the selected
					// item. Example: items "A","B","C" with index 0 selected and a model value of
					// "C" give position 2, and the selection moves to index 2.
					if (!EqualsOrBothNull(model, spin.Adapter.GetItem(selectedPosition))){
						int newPosition = adapter.GetPosition (model);
						spin.SetSelection (newPosition);
                    }
				},
				MapToValueAct = () => 
				{
					// Reads the selected item and stores it only when it differs from the model
					// value.
					T model = adapter.GetItem(spin.SelectedItemPosition);
					if (!EqualsOrBothNull(getFromModel(), model))
					{
					    setOnModel(model);
					}
				},
				ShouldBeEnabledFunc = shouldBeEnabledFunc
			};
			spin.ItemSelected += (s, e) => {
				map.MapToValue();
			};
			Add (map);
			return map;
		}

	    private T FindViewById<T>(int resourceID) where T : View
	    {
	        // A root view given to the constructor takes precedence; otherwise the lookup goes
	        // through the activity.
	        if (_view != null)
	        {
	            return _view.FindViewById<T>(resourceID);
	        }
	        return _activity.FindViewById<T>(resourceID);
	    }

	    private static bool EqualsOrBothNull (object o1, object o2)
		{
		    // Reference equality covers two nulls and the same instance. Otherwise a null o1 gives
		    // false, and a non-null o1 lets its own Equals decide, so two equal strings that are
		    // separate instances still count as equal.
		    return (o1 == o2) || (o1 != null && o1.Equals(o2));
		}

	}
}
