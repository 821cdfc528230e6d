/*
 * Holds an integer story value that also works as a boolean (positive means true) and exposes it
 * through the untyped StoryVariable GetValue/SetValue pair. The nested serializable Condition and
 * Assignment classes each point at an IntStoryVariable: a Condition compares its value with a
 * fixed number or another variable, and an Assignment rewrites it by setting, arithmetic, bit
 * operations or a random draw. CompareTypes and AssignTypes choose which operation runs.
 */
using UnityEngine;


public class IntStoryVariable : StoryVariable {

	public int value = 0;




	/// <summary>
	/// Any positive value reads as true, so zero and all negative values read as false.
	/// </summary>
	public bool IsTrue {
		get { return this.value > 0; }
	}


	public bool IsFalse {
		get { return this.value <= 0; }
	}




	public void SetTrue () {
		this.SetBool( true );
	}


	public void SetFalse () {
		this.SetBool( false );
	}


	/// <summary>
	/// Writes exactly 1 or 0, so an earlier value such as 5 is replaced rather than kept.
	/// </summary>
	public void SetBool (bool state) {
		this.value = state ? 1 : 0;
	}




	public override object GetValue () {
		return this.value;
	}


	/// <summary>
	/// Only a boxed int is accepted; null or any other type, such as a boxed long or float, leaves
	/// the value untouched and returns false.
	/// </summary>
	public override bool SetValue (object val) {
		if (val != null && val is int) {
			this.value = (int) val;
			return true;
		}

		return false;
	}



	/// <summary>
	/// A test on one variable. It evaluates false whenever no variable is assigned.
	/// </summary>
	[System.Serializable]
	public class Condition {

		public IntStoryVariable		variable;
		public CompareTypes			compareType;
		public IntStoryVariable		compareWithVariable;
		public int					compareValue;




		public bool VerifySetup () {
			return this.variable != null;
		}


		/// <summary>
		/// The right-hand side is compareValue unless compareWithVariable is set, in which case
		/// that variable's current value is used instead. A compareType that matches no case falls
		/// through to false.
		/// </summary>
		public bool IsTrue () {
			if (this.variable != null) {
				int cmpVal = this.compareValue;
				if (this.compareWithVariable != null) {
					cmpVal = this.compareWithVariable.value;
				}


				switch (this.compareType) {
					case CompareTypes.EqualTo:
						return this.variable.value == cmpVal;

					case CompareTypes.LessThan:
						return this.variable.value < cmpVal;

					case CompareTypes.GreaterThan:
						return this.variable.value > cmpVal;

					case CompareTypes.LessThanOrEqual:
						return this.variable.value <= cmpVal;

					case CompareTypes.GreaterThanOrEqual:
						return this.variable.value >= cmpVal;

					// With value 6 (binary 110) and cmpVal 3 (011), the AND is 2: BitwiseAndAny is
					// true, BitwiseAnd is false because not every bit of 3 is set, and
					// BitwiseAndNot is false because one bit overlaps.
					case CompareTypes.BitwiseAndAny:
						return (this.variable.value & cmpVal) != 0;

					case CompareTypes.BitwiseAnd:
						return (this.variable.value & cmpVal) == cmpVal;

					case CompareTypes.BitwiseAndNot:
						return (this.variable.value & cmpVal) == 0;

					case CompareTypes.NotEqualTo:
						return this.variable.value != cmpVal;
				}
			}

			return false;
		}
	}


	/// <summary>
	/// A change to one variable. It does nothing when no variable is assigned.
	/// </summary>
	[System.Serializable]
	public class Assignment {

		public IntStoryVariable		variable;
		public AssignTypes			assignType;
		public int					randomizeMinimum;
		public int					randomizeMaximum		= 100;
		public bool					dontRandomizeCurrent		= false;
		public int					setValue;




		/// <summary>
		/// For RandomizeSet, an inverted range is repaired by raising the maximum to the minimum,
		/// and the warning is logged with obj as its context. The return value only reports whether
		/// a variable is assigned.
		/// </summary>
		public bool VerifySetup (Object obj) {
			if (this.assignType == AssignTypes.RandomizeSet) {
				if (this.randomizeMaximum < this.randomizeMinimum) {
					this.randomizeMaximum = this.randomizeMinimum;

					Debug.LogWarning( "The randomize maximum value is lower than the randomize minimum value.", obj );
				}
			}

			return this.variable != null;
		}


		public void Assign () {
			if (this.variable != null) {
				switch (this.assignType) {
					case AssignTypes.Set:
						this.variable.value = this.setValue;
						break;

					case AssignTypes.BitwiseOr:
						this.variable.value |= this.setValue;
						break;

					case AssignTypes.BitwiseAnd:
						this.variable.value &= this.setValue;
						break;

					case AssignTypes.BitwiseAndNot:
						// Clears the bits of setValue: a value of 7 with setValue 2 becomes 5.
						this.variable.value &= ~this.setValue;
						break;

					case AssignTypes.Add:
						this.variable.value += this.setValue;
						break;

					case AssignTypes.Subtract:
						this.variable.value -= this.setValue;
						break;

					case AssignTypes.RandomizeSet:
						// Equal bounds skip randomizing and store the minimum, even when
						// dontRandomizeCurrent is set.
						if (this.randomizeMinimum == this.randomizeMaximum) {
							this.variable.value = this.randomizeMinimum;
						} else if (this.dontRandomizeCurrent && this.variable.value >= this.randomizeMinimum && this.variable.value <= this.randomizeMaximum) {
							// Draws from a range one value smaller and shifts results at or above
							// the current value up by one, so the current value is never picked.
							// With min 1, max 3 and current 2, the draw gives 1 or 2, and 2
							// becomes 3, so the result is 1 or 3.
							int newValue = Random.Range( this.randomizeMinimum, this.randomizeMaximum );
							if (newValue >= this.variable.value) {
								newValue += 1;
							}

							this.variable.value = newValue;
						} else {
							// The integer Random.Range excludes its upper bound, so the +1 makes
							// the maximum reachable.
							this.variable.value = Random.Range( this.randomizeMinimum, this.randomizeMaximum + 1 );
						}
						break;

					default:
						Debug.LogWarning( "Unable to execute variable set with unknown operation: " + this.assignType.ToString() );
						break;
				}
			}
		}
	}



	public enum AssignTypes {
		Set,
		RandomizeSet,
		BitwiseOr,
		BitwiseAnd,
		BitwiseAndNot,
		Add,
		Subtract
	}


	public enum CompareTypes {
		EqualTo,
		LessThan,
		GreaterThan,
		LessThanOrEqual,
		GreaterThanOrEqual,
		BitwiseAndAny,
		BitwiseAnd,
		BitwiseAndNot,
		NotEqualTo
	}
}
