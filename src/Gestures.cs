/*
 * Picks a random gesture animation for a given mood and returns it as an AnimationInfo. Each mood
 * has two parallel string arrays, one of animation names and one of the animation sets they belong
 * to, so entry i of one pairs with entry i of the other. GetGestureInfo draws one index and uses
 * it on both arrays of the chosen mood.
 */
using System;

using GTA;

 namespace PlayerMovement
 {
 	// Stores animation set and name separately.
 	// Useful when there are more than one group of animations with same name.
 	class AnimationInfo
 	{
 		/// <summary>
 		/// The set the animation is looked up in; the name alone may not be unique, so the pair is
 		/// kept together.
 		/// </summary>
 		internal GTA.AnimationSet AnimSet { get; private set; }
 		internal string Name { get; private set; }
 
 		/// <summary>
 		/// Both values are stored as given, and the private setters keep them fixed after
 		/// construction.
 		/// </summary>
 		internal AnimationInfo( GTA.AnimationSet set, string name )
 		{
 			AnimSet = set;
 			Name = name;
 		}
 	}

 	/// <summary>
 	/// Selects which pair of arrays GetGestureInfo draws from; any value other than Happy takes the
 	/// angry arrays.
 	/// </summary>
 	enum Mood
 	{
 		Happy,
 		Angry
 	}

 	static class Gestures
 	{
 		/// <summary>
 		/// Parallel to happyAnimSets: the name at index i is played from the set at the same index.
 		/// </summary>
 		static string[] happyAnimNames =
 		{
 			"agree", "please", "time",
 			"nod_yes", "we_can_do_it", "point_right",
 			"you_dig", "yeah_i_got_it", "indicate_listener",
 			"me", "like_this", "you_will_love this",
 			"want_some_of_this", "ok", "youre_right",
 			"let_me_think", "i_will", "ill_do_it",
 			"i_get_it", "positive", "raise_hands",
 			"point_fwd", "indicate_left", "good",
 			"well_alright", "absolutely", "that_way",
 			"sure", "hello", "amazing",
 			"hey", "indicate_right_c", "yes",
 			"indicate_right_b", "salute", "wave",
 			"rock"
 		};

 		/// <summary>
 		/// Most entries use the male gesture set, but the last three use the mp_male set, so
 		/// "salute", "wave" and "rock" come from it.
 		/// </summary>
 		static string[] happyAnimSets =
 		{
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@mp_male", "gestures@mp_male", "gestures@mp_male"
 		};

 		/// <summary>
 		/// Parallel to angryAnimSets by index, the same way as the happy arrays.
 		/// </summary>
 		static string[] angryAnimNames =
 		{
 			"how", "its_mine", "u_cant_do_that",
			"what", "despair", "ive_forgot",
			"i_cant_say", "go_away", "this_and_that",
			"kiss_my_ass", "wot_the_fuck", "say_again",
			"im_sorry", "its_ok", "unbelievable",
			"i_said_no", "tosser", "fold_arms_oh_yeah",
			"later", "i_give_up", "shock",
			"its_done", "oh_shit", "no_really",
			"piss_off", "to_hell_with_it", "shut_up",
			"u_thin_i'm_stupid", "disbelief", "nod_no",
			"whatever", "leave_it_2_me", "not_me",
			"ok_ok", "come_on", "threaten",
			"im_telling_you", "u_understand", "u_serious",
			"exactly", "why", "dont_hit_me",
			"i_dont_have", "numbnuts", "are_you_in",
			"we", "well", "anger_a",
			"shit", "how_much", "indicate_back",
			"tell_me_about_it", "give_me_a_break", "goddamn",
			"stop", "uptight", "i_couldnt",
			"im talking_2_you", "do_it", "but_why",
			"that", "screw_you", "is_this_it",
			"not_sure", "im_begging_you", "bring_it_on",
			"no_chance", "u_talkin_2_me", "whatever_c",
			"easy_now", "dont_know", "over_there",
			"negative", "i_dont_think_so", "this_big",
			"damn", "forget_it", "touch_face",
			"of_course", "natuarally", "come_here",
			"if_u_say_so", "im_not_sure", "enough",
			"how_could_you", "bring_it_to_me", "finger"
 		};

 		/// <summary>
 		/// The final entry uses the mp_male set, so it pairs with "finger", the last angry name.
 		/// </summary>
 		static string[] angryAnimSets =
 		{
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@male",
 			"gestures@male", "gestures@male", "gestures@mp_male"
 		};

 		/// <summary>
 		/// Returns a new AnimationInfo built from the set and name found at one shared random index
 		/// in the arrays for the mood.
 		/// </summary>
 		internal static AnimationInfo GetGestureInfo( Mood mood )
 		{
 			// The index range comes from the names array only, so the matching sets array must be
 			// at least as long, or the lookup below throws.
 			int animCount = mood == Mood.Happy ?
 				happyAnimNames.Length : angryAnimNames.Length;
 			System.Random r = new System.Random();
 			// The upper bound of Next is exclusive, so for the 37 happy entries the index runs
 			// from 0 to 36.
 			int animIndex = r.Next( 0, animCount );

 			// The chosen set string is wrapped in a new AnimationSet, while the name at the same
 			// index is passed through unchanged.
 			return new AnimationInfo(
 				new AnimationSet(
 					mood == Mood.Happy ?
 					happyAnimSets[animIndex] : angryAnimSets[animIndex] ),
 					mood == Mood.Happy ?
 					happyAnimNames[animIndex] : angryAnimNames[animIndex]);
 		}
 	}
}
