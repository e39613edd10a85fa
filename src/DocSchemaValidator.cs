using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace iMiniArchiver
{
	internal class DocSchemaValidator
	{
		private XmlDocument doc; // will be filled by this class
		private XmlSchema xSchema; // will be filled by this class
		private ValidationEventHandler validationEventHandler;
		private string strSchemaMess;
		private string strDocMess;
        private bool _valid = false;

		#region Public Methods
		public DocSchemaValidator()
		{
			validationEventHandler = new ValidationEventHandler(Schema_ValidationEventHandler);
			xSchema = new XmlSchema();
			doc = new XmlDocument();
			// A null resolver stops Load from fetching external DTDs or entities.
			doc.XmlResolver = null;
		}
	
		/// <summary>
		/// gets Validationevent from XmlSchema Object and stores its message
		/// </summary>
		private void Schema_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// Only the last message is kept; earlier warnings are overwritten.
			strSchemaMess = e.Message;
		}

		
		/// <summary>
		/// read XSD file and returns validation errors
		/// </summary>
		public string ValidateSchema(string schemaFile) 
		{
			// Returns an empty string when the schema read without any reported problem.
			strSchemaMess = "";

			try
			{
                using (XmlReader schemaReader = XmlReader.Create(schemaFile))
                    xSchema = XmlSchema.Read(schemaReader,
					    new ValidationEventHandler(Schema_ValidationEventHandler));
			}
			catch (Exception exc) 
			{
				strSchemaMess = exc.Message;
			}

            return strSchemaMess;
		}
		
		/// <summary>
		/// read XML file and returns load errors
		/// </summary>
		public string ValidateDocument(string xmldoc) 
		{
			strDocMess = "";

			try
			{
				doc.Load(xmldoc);
			}
			catch (Exception exc) 
			{
				strDocMess = exc.Message;
			}
			
			if (strDocMess != "") 
			{
				return strDocMess;
			}
			else 
			{
				return "";
			}
		}		
		
		/// <summary>
		/// validates given xmlfile against given xml schema file!
		/// </summary>
		public string ValidateAgainstSchema(string xdoc, string schema)
		{
            // Valid starts true and is set false by settings_ValidationEventHandler or a read
            // error, so it is meaningful only after a validation pass.
            _valid = true;
            strSchemaMess = "";
            XmlReaderSettings config = new XmlReaderSettings();
            using (XmlReader schemaReader = XmlReader.Create(schema))
                config.Schemas.Add(XmlSchema.Read(schemaReader,
					    new ValidationEventHandler(Schema_ValidationEventHandler)));
            config.ValidationType = ValidationType.Schema;
            config.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);
            
            XmlReader validationReader = XmlReader.Create(xdoc, config);
            try
            {
                // The empty loop just reads the whole document; errors arrive through the event
                // handler or as an exception.
                do
                {
                } while (validationReader.Read());
            }
            catch (Exception e)
            {
                _valid = false;
                strSchemaMess = e.Message;
            }
            finally
            {
                validationReader.Close();
            }

            // zurückgeben!
			return strSchemaMess;		
		}

        public string ValidateAgainstSchema(Stream xdoc, XmlSchemaSet schema) {
            _valid = true;
            strSchemaMess = "";
            XmlReaderSettings config = new XmlReaderSettings();
            config.Schemas.Add(schema);
            config.ValidationType = ValidationType.Schema;
            config.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);
            // seek to pos 0 !
            xdoc.Position=0;
            XmlReader validationReader = XmlReader.Create(xdoc, config);
            try {
                do {
                } while (validationReader.Read());
            } catch (Exception e) {
                _valid = false;
                strSchemaMess = e.Message;
                validationReader.Close();
            }

            // zurückgeben!
            return strSchemaMess;
        }

        public bool Valid
        {
            get { return _valid; }
        }
		#endregion Public Methods
		#region Private Methods
		/// <summary>
		/// Each validation error clears Valid, and the message of the last one is the one returned.
		/// </summary>
		private void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
            _valid = false;
			strSchemaMess = e.Message;
		}
				
		#endregion Private Methods		
	}
}
