/*
 * Stores four integer attributes, with in-place arithmetic that returns the same object for
 * chaining, and comparisons against a requirement set and percentage weights.
 */
using System.Text;
using UnityEngine;

// Can be used for base stats for a player, or attributes of an item.
public class PlayerAttribs {
	public int strength;
	public int agility;
	public int intell;
	public int stamina;

	public PlayerAttribs() { }
	
	public PlayerAttribs(int strength, int agility, int intell, int stamina) {
		this.strength = strength;
		this.agility = agility;
		this.intell = intell;
		this.stamina = stamina;
	}

	public bool IsZero() {
		return strength == 0 && agility == 0 && intell == 0 && stamina == 0;
	}
	
	/// <summary>
	/// For each attribute where both require and r are positive, the ratio of this value to the
	/// requirement, capped at 1, is weighted by r as a percentage and summed. With strength 8
	/// against a requirement of 10 and r.strength 50, the term is 0.8 * 0.5 = 0.4. If r is all
	/// zero, the result is 1 whatever require holds.
	/// </summary>
	public float Fraction(PlayerAttribs require, PlayerAttribs r) {
		float sum = 0;
		if (require.strength > 0 && r.strength > 0) {
			sum += Mathf.Min(1f, (float) strength / (float) require.strength) * r.strength / 100f;
		}
		if (require.agility > 0 && r.agility > 0) {
			sum += Mathf.Min(1f, (float) agility / (float) require.agility) * r.agility / 100f;
		}
		if (require.intell > 0 && r.intell > 0) {
			sum += Mathf.Min(1f, (float) intell / (float) require.intell) * r.intell / 100f;
		}
		if (require.stamina > 0 && r.stamina > 0) {
			sum += Mathf.Min(1f, (float) stamina / (float) require.stamina) * r.stamina / 100f;
		}
		if (r.IsZero()) {
			sum = 1;
		}
		return sum;
	}

	/// <summary>
	/// Weighted sum with r read as percentages: (10,10,10,10) against r (50,0,50,0) gives 10.
	/// </summary>
	public float Combined(PlayerAttribs r) {
		return (strength * r.strength + agility * r.agility + intell * r.intell + stamina * r.stamina) / 100f;
	}
	
	public bool Matches(PlayerAttribs s) {
		return strength >= s.strength && agility >= s.agility && intell >= s.intell &&
				stamina >= s.stamina;
	}

	public PlayerAttribs Add(PlayerAttribs s) {
		strength += s.strength;
		agility += s.agility;
		intell += s.intell;
		stamina += s.stamina;
		return this;
	}
	
	public PlayerAttribs Subtract(PlayerAttribs s) {
		strength -= s.strength;
		agility -= s.agility;
		intell -= s.intell;
		stamina -= s.stamina;
		return this;
	}
	
	/// <summary>
	/// Each value is rounded up, so 3 * 1.15 becomes 4, and the object itself is changed.
	/// </summary>
	public PlayerAttribs Multiply(float mult) {
		strength = Mathf.CeilToInt(strength * mult);
		agility = Mathf.CeilToInt(agility * mult);
		intell = Mathf.CeilToInt(intell * mult);
		stamina = Mathf.CeilToInt(stamina * mult);
		return this;
	}

	public override string ToString() {
		StringBuilder s = new StringBuilder();
		s.Append("(").Append(strength).Append(",").Append(agility).Append(",")
			.Append(intell).Append(",").Append(stamina).Append(")");
		return s.ToString();
	}
}
