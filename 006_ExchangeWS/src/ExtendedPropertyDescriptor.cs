/*
 * Holds a GUID, name and MAPI type string for one extended property, each read and written through
 * an unchecked get/set method pair.
 */
using System;

internal sealed class ExtendedPropertyDescriptor {
	private Guid _guidField;

	private string _nameField;

	private string _mapiTypeField;

	public Guid GetGuid() {
		return this._guidField;
	}

	public void SetGuid(Guid value) {
		this._guidField = value;
	}

	public string GetName() {
		return this._nameField;
	}

	public void SetName(string value) {
		this._nameField = value;
	}

	public string GetMapiType() {
		return this._mapiTypeField;
	}

	public void SetMapiType(string value) {
		this._mapiTypeField = value;
	}
}
