/*
 * Subclasses the MvvmCross fragment presentation attribute only to give its constructor different
 * default arguments. Every parameter is passed unchanged to the base constructor.
 */
using System;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Pridavex.Views {
	public class MvxFragmentPresentationAttributeX : MvxFragmentPresentationAttribute {
		/// <summary>
		/// Callers who omit arguments get these fixed integer container and animation defaults,
		/// with transitionStyle set to int.MinValue. Fragments are cacheable and are not added to
		/// the back stack unless the caller says otherwise.
		/// </summary>
		public MvxFragmentPresentationAttributeX(Type activityHostViewModelType = null, int fragmentContentId = 16908290, bool addToBackStack = false, int enterAnimation = 2130772014, int exitAnimation = 2130772015, int popEnterAnimation = 2130772013, int popExitAnimation = 2130772016, int transitionStyle = int.MinValue, Type fragmentHostViewType = null, bool isCacheableFragment = true) : base(activityHostViewModelType, fragmentContentId, addToBackStack, enterAnimation, exitAnimation, popEnterAnimation, popExitAnimation, transitionStyle, fragmentHostViewType, isCacheableFragment)
		{
		}
	}
}
