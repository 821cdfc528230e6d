public class BoxedValue<T> {
	public T Value;
	public bool NotNull {
		get {
			return Value != null;
		}
	}
}
