/*
 * Models a validator as a tree: a Validator holds Fields keyed by id, each Field holds Rules keyed
 * by validator name, and each Rule holds condition strings. The tree is filled in one of two ways.
 * Through IXmlSerializable.ReadXml, each level's ReadElement reads its attributes and then hands
 * nested elements to the child's ReadElement. Otherwise the constructors take a nested graph of
 * string-keyed dictionaries and object arrays. Output is only the JavaScript-style object text
 * from ToJson, which each level calls on its children; WriteXml throws NotSupportedException, so
 * XML is read and never written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melteno.Site.Managers {
	[XmlRoot(ElementName = "validator")]
	public class Validator: IXmlSerializable {
		public string Id { get; private set; }
		public FieldCollection Fields { get; private set; }
		public string Template { get; private set; }
		public Dictionary<string, string> Properties { get; private set; }
		/// <summary>
		/// Hash comes from ToString, which covers the id and every field, so within one process two
		/// validators with equal signature strings give the same Hash.
		/// </summary>
		public int Hash { get { return this.ToString().GetHashCode(); } }

		public Validator() {
			this.Fields = new FieldCollection();
			this.Properties = new Dictionary<string, string>();
		}
		public Validator(string id) : this() {
			this.Id = id;
		}
		/// <summary>
		/// Expects "fields" to be an object[] whose items are Dictionary&lt;string, object&gt;, or
		/// the casts throw InvalidCastException; two fields with the same id make FieldCollection
		/// throw ArgumentException.
		/// </summary>
		public Validator(Dictionary<string, object> o) : this() {
			if (o.ContainsKey("id")) {
				this.Id = Convert.ToString(o["id"]);
			}
			if (o.ContainsKey("fields")) {
				foreach (Dictionary<string, object> field in (object[])o["fields"]) {
					this.Fields.Add(new Field(field));
				}
			}
		}

		/// <summary>
		/// Builds the signature that Hash depends on. It starts with the id, then adds for each
		/// field a rounded weight from a counter that starts at 4 and steps by 3, followed by the
		/// field's own ToString. Example: the first field gets round(4 * 8.167 / 7, 3) = 4.667 and
		/// the second gets round(7 * 8.167 / 10, 3) = 5.717.
		/// </summary>
		public override string ToString() {
			string ret = string.Format("{0}@24;'", this.Id);
			int counter = 4;
			foreach (Field field in this.Fields) {
				ret += string.Format("{0}$d&{1}", Math.Round((decimal)((counter * 8.167) / (counter + 3)), 3), field);
				counter += 3;
			}

			return ret;
		}

		public string ToJson() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("{");

			// write out additional properties
			bool first = true;
			// The id is written only if it is a key here, which happens when it came in as an XML
			// attribute; the dictionary constructor leaves Properties empty, giving for example
			// "{hash: 123,fields: []}".
			foreach (string key in this.Properties.Keys) {
				if (!first)
					sb.Append(",");
				sb.AppendFormat("{0}: '{1}'", key, this.Properties[key]);
				first = false;
			}

			// write out the hash
			if (!first) sb.Append(",");
			sb.AppendFormat("hash: {0}", this.Hash);

			// write out the template
			if (!string.IsNullOrEmpty(this.Template)) {
				// The hash is always written before this, so the template and fields parts can
				// begin with a comma unconditionally.
				sb.AppendFormat(",template: '{0}'", this.Template);
			}

			// write out the fields
			first = true;
			sb.Append(",fields: [");
			foreach (Field field in this.Fields) {
				if (!first) sb.Append(",");
				sb.Append(field.ToJson());
				first = false;
			}
			sb.Append("]");

			sb.Append("}");

			return sb.ToString();
		}

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() {
			return null;
		}

		/// <summary>
		/// Every attribute, including id, is added to Properties, and Dictionary.Add throws
		/// ArgumentException if one instance reads an element twice. The id match ignores case, but
		/// the key keeps the attribute's own spelling.
		/// </summary>
		private void ReadElement(XmlReader reader) {
			if (reader.HasAttributes) {
				while (reader.MoveToNextAttribute()) {
					if (reader.Name.ToLower() == "id") {
						this.Id = reader.Value;
					}
					this.Properties.Add(reader.Name, reader.Value);
				}
			}
			// Moves back from the last attribute to the element, so IsEmptyElement and Depth
			// describe the validator element itself; a self-closing element has no children to
			// read.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// read sub elements
			int depth = reader.Depth;
			// Reads until the end tag at the validator's own depth, because end tags of nested
			// elements are deeper; text and whitespace nodes have an empty Name and match no case.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) {
					break;
				} else if (reader.NodeType != XmlNodeType.EndElement) {
					switch (reader.Name) {
						case "template":
							// Advances from the start tag to the first node with a non-empty
							// value, usually the text content, or stops at an end tag. Line feeds
							// are removed and the ends trimmed, and the Read that follows steps
							// past that node.
							while (string.IsNullOrEmpty(reader.Value) && reader.NodeType != XmlNodeType.EndElement) {
								reader.Read();
							}
							this.Template = reader.Value.Replace("\n", "").Trim();
							reader.Read();
							break;
						case "field":
							Field field = new Field();
							// Field.ReadElement consumes everything up to the field's own end tag,
							// so this loop resumes after it.
							field.ReadElement(reader);
							this.Fields.Add(field);
							break;
					}
				}
			}
		}

		void IXmlSerializable.ReadXml(XmlReader reader) {
			this.ReadElement(reader);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Keyed by field id, so Fields[id] finds a field and adding a second field with an id
		/// already present throws ArgumentException.
		/// </summary>
		public class FieldCollection : KeyedCollection<string, Field> {
			protected override string GetKeyForItem(Field item) {
				return item.Id;
			}
		}

		[XmlRoot(ElementName = "field")]
		public class Field: IXmlSerializable {
			public string Id { get; private set; }
			public string Value { get; private set; }
			public RuleCollection Rules { get; private set; }
			public Dictionary<string, string> Properties { get; private set; }

			public Field() {
				this.Rules = new RuleCollection();
				this.Properties = new Dictionary<string, string>();
			}
			public Field(string id, string value) : this() {
				this.Id = id;
				this.Value = value;
			}
			/// <summary>
			/// A "value" array is joined with semicolons, so { "a", 1 } becomes "a;1"; any other
			/// value goes through Convert.ToString, which turns null into an empty string.
			/// </summary>
			public Field(Dictionary<string, object> o) : this() {
				if (o.ContainsKey("id")) {
					this.Id = Convert.ToString(o["id"]);
				}
				if (o.ContainsKey("value")) {
					object value = o["value"];
					if (value != null && value.GetType() == typeof(object[])) {
						bool first = true;
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						foreach (object val in (object[])value) {
							if (!first) sb.Append(";");
							sb.Append(Convert.ToString(val));
							first = false;
						}
						this.Value = sb.ToString();
					} else {
						this.Value = Convert.ToString(o["value"]);
					}
				}
				if (o.ContainsKey("rules")) {
					foreach (Dictionary<string, object> rule in (object[])o["rules"]) {
						this.Rules.Add(new Rule(rule));
					}
				}
			}

			/// <summary>
			/// This is the per-field part of Validator.ToString. For each rule the current string
			/// is appended to itself and then followed by a weight and the rule's ToString. The
			/// weight starts at round(5 * 6.574 / 9, 2) = 3.65, and the counter steps by 4.
			/// </summary>
			public override string ToString() {
				string ret = "%dB!" + this.Id + "^5`Hs";
				int counter = 5;
				foreach (Rule rule in this.Rules) {
					ret += ret + Math.Round((decimal)((counter * 6.574) / (counter + 4)), 2) + rule.ToString();
					counter += 4;
				}

				return ret;
			}

			/// <summary>
			/// Unlike Validator.ToJson there is no hash here, and id and value appear only through
			/// Properties, so a field built from a dictionary yields "{rules: [...]}".
			/// </summary>
			public string ToJson() {
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("{");

				// write out additional properties
				bool first = true;
				foreach (string key in this.Properties.Keys) {
					if (!first)
						sb.Append(",");
					sb.AppendFormat("{0}: '{1}'", key, this.Properties[key]);
					first = false;
				}
				if (!first)
					sb.Append(",");

				// write out the rules
				first = true;
				sb.Append("rules: [");
				foreach (Rule rule in this.Rules) {
					if (!first) sb.Append(",");
					sb.Append(rule.ToJson());
					first = false;
				}
				sb.Append("]");
				
				sb.Append("}");

				return sb.ToString();
			}

			System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() {
				return null;
			}

			/// <summary>
			/// Public so that Validator.ReadElement can call it with the reader on a field start
			/// tag; the id and value attributes match case-insensitively and also land in
			/// Properties.
			/// </summary>
			public void ReadElement(XmlReader reader) {
				if (reader.HasAttributes) {
					while (reader.MoveToNextAttribute()) {
						if (reader.Name.ToLower() == "id") {
							this.Id = reader.Value;
						} else if (reader.Name.ToLower() == "value") {
							this.Value = reader.Value;
						}
						this.Properties.Add(reader.Name, reader.Value);
					}
				}
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;

				// read sub elements
				int depth = reader.Depth;
				// Any node named rule below the field, at whatever depth, is read as a Rule;
				// Rule.ReadElement consumes through its own end tag, so that end tag never reaches
				// this check.
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) {
						break;
					} else if (reader.Name == "rule") {
						Rule rule = new Rule();
						rule.ReadElement(reader);
						this.Rules.Add(rule);
					}
				}
			}

			void IXmlSerializable.ReadXml(XmlReader reader) {
				this.ReadElement(reader);
			}

			void IXmlSerializable.WriteXml(XmlWriter writer) {
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Keyed by the rule's validator name, so a field holds at most one rule per validator
		/// name, and a duplicate throws ArgumentException.
		/// </summary>
		public class RuleCollection : KeyedCollection<string, Rule> {
			protected override string GetKeyForItem(Rule item) {
				return item.Validator;
			}
		}

		[XmlRoot(ElementName = "rule")]
		public class Rule: IXmlSerializable {
			public string Validator { get; private set; }
			public string Text { get; private set; }
			public Dictionary<string, string> Properties { get; private set; }
			public List<string> Conditions { get; private set; }

			public Rule() {
				this.Properties = new Dictionary<string, string>();
				this.Conditions = new List<string>();
			}
			public Rule(string validator, string text) : this() {
				this.Validator = validator;
				this.Text = text;
			}
			/// <summary>
			/// Each "conditions" item is cast to string, so an item that is not a string throws
			/// InvalidCastException.
			/// </summary>
			public Rule(Dictionary<string, object> o) : this() {
				if (o.ContainsKey("validator")) {
					this.Validator = Convert.ToString(o["validator"]);
				}
				if (o.ContainsKey("text")) {
					this.Text = Convert.ToString(o["text"]);
				}
				if (o.ContainsKey("conditions")) {
					foreach (object val in (object[])o["conditions"]) {
						this.Conditions.Add((string)val);
					}
				}
			}

			/// <summary>
			/// This is the per-rule part of the Field signature and covers only Validator and Text,
			/// so conditions and properties do not affect Hash.
			/// </summary>
			public override string ToString() {
				return string.Format("{0}$d&{1}%4*", this.Validator, this.Text);
			}
			/// <summary>
			/// Validator and text appear only through Properties. For example, a rule read from
			/// &lt;rule validator="required"/&gt; gives "{validator: 'required',conditions: []}".
			/// </summary>
			public string ToJson() {
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				sb.Append("{");

				// write out additional properties
				bool first = true;
				foreach (string key in this.Properties.Keys) {
					if (!first)
						sb.Append(",");
					sb.AppendFormat("{0}: '{1}'", key, this.Properties[key]);
					first = false;
				}
				if (!first)
					sb.Append(",");

				// write out the conditions
				first = true;
				sb.Append("conditions: [");
				foreach (string condition in this.Conditions) {
					if (!first) sb.Append(",");
					sb.AppendFormat("'{0}'", condition);
					first = false;
				}
				sb.Append("]");

				sb.Append("}");

				return sb.ToString();
			}

			System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() {
				return null;
			}

			public void ReadElement(XmlReader reader) {
				if (reader.HasAttributes) {
					while (reader.MoveToNextAttribute()) {
						if (reader.Name.ToLower() == "validator") {
							this.Validator = reader.Value;
						} else if (reader.Name.ToLower() == "text") {
							this.Text = reader.Value;
						}
						this.Properties.Add(reader.Name, reader.Value);
					}
				}
				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;

				// read sub elements
				int depth = reader.Depth;
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) {
						break;
					} else if (reader.Name == "condition") {
						// Skips forward in the same way as the Validator template and then strips
						// line feeds and trims, so an empty <condition></condition> adds an empty
						// string.
						while (string.IsNullOrEmpty(reader.Value) && reader.NodeType != XmlNodeType.EndElement) {
							reader.Read();
						}
						this.Conditions.Add(reader.Value.Replace("\n", "").Trim());
						reader.Read();
					}
				}
			}

			void IXmlSerializable.ReadXml(XmlReader reader) {
				this.ReadElement(reader);
			}

			void IXmlSerializable.WriteXml(XmlWriter writer) {
				throw new NotSupportedException();
			}
		}
	}
}
