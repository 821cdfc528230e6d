using System;

/// <summary>
/// Thrown by InputUtility when a text entry breaks a rule; the message is meant for the user.
/// </summary>
public class InputException : Exception
{
	public InputException(string message) : base(message)
	{
	}
}
