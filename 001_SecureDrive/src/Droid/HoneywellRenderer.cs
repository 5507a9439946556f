/*
 * Masks a PIN entry field on Android by attaching the password transformation to the native
 * EditText. The mask is set again on every focus change and on every text change, and focusing the
 * field selects all of its text. A separate transformation method shows each character of the
 * source text as a bullet. It does this by wrapping the source in a character sequence whose
 * CharAt returns a bullet for every index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using SecureDrive.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.PinEntry), typeof(SecureDrive.Droid.PinEntryRenderer))]
namespace SecureDrive.Droid
{
    public class PinEntryRenderer : EntryRenderer
    {
        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect)
        {
            // Focus changes re-apply the shared password mask instance, so moving into or out of
            // the field leaves the text masked.
            Control.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Handlers are wired only on the first attach to a live element. A renderer moved from
            // one element to another returns here and adds no second TextChanged handler.
            if (e.OldElement != null || Element == null) return;

            var nativeEditText = (EditText)Control;

            // Each edit sets the mask again on the same EditText, so the text stays masked after
            // every change.
            nativeEditText.TextChanged += (object sender, Android.Text.TextChangedEventArgs ev) =>
            {
                nativeEditText.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
            };


            // This line will cause all the text to be selected whenever the user focuses on the inputbox
            nativeEditText.SetSelectAllOnFocus(true);
        }

        /// <summary>
        /// Delegates to the base handling with no change.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return base.OnKeyUp(keyCode, e);
        }
    }


    // https://stackoverflow.com/questions/38430305/how-to-instantly-display-all-entry-characters-that-are-entered-in-android/53538070#53538070
    public class HiddenPasswordTransformationMethod : Android.Text.Method.PasswordTransformationMethod
    {
        /// <summary>
        /// Wraps the live source rather than a copy, so the masked length tracks the text as it is
        /// edited.
        /// </summary>
        public override ICharSequence GetTransformationFormatted(ICharSequence source, Android.Views.View view)
        {
            return new PasswordCharSequence(source);
        }
    }

    /// <summary>
    /// Length follows the source and CharAt returns a bullet for any index, so "1234" is drawn as
    /// four bullets.
    /// </summary>
    public class PasswordCharSequence : Java.Lang.Object, ICharSequence
    {
        char DOT = '\u2022';
        ICharSequence _source;

        public PasswordCharSequence(ICharSequence source)
        {
            _source = source;
        }

        public char CharAt(int index)
        {
            return DOT;
        }

        public int Length()
        {
            return _source.Length();
        }

        /// <summary>
        /// Sub-sequences and enumeration return the source text itself, not bullets.
        /// </summary>
        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            return _source.SubSequenceFormatted(start, end);
        }

        public IEnumerator<char> GetEnumerator()
        {
            return _source.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _source.GetEnumerator();
        }
    }
}
