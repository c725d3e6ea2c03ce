/*
 * Runs XML import scripts against a collection. ImportFile loads a file and either hands a
 * "script" root to Controller or passes the root to DoCommands. DoCommands dispatches on the
 * element name: server commands, batches, nested file imports, creation of collections, collection
 * types or section types, and conditional "if" blocks. One name-to-object dictionary is passed
 * through every recursive call: an import's "return" stores its result under a name, a later
 * "target" reads it back, and "refresh" empties it. Relative source files are looked up in the
 * directory of the file being processed, which changes for each nested import.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using LanveTec.ENFramework.Server;
using LanveTec.ENController.UI;

namespace LanveTec.ENFramework.Client
{
	public static class ImportFileController
	{
        /// <summary>
        /// A collection element counts as a section type when it has a sectionType child and no
        /// collectionType child.
        /// </summary>
        private static bool IsSectionTypeCollectionNode(XmlElement n)
        {
            return n.Name == "collection" && n.SelectSingleNode( "collectionType" ) == null && n.SelectSingleNode( "sectionType" ) != null;
        }

        private static bool IsCollectionNode(XmlElement n)
        {
			return n.Name == "collection";
		}

		/// <summary>
		/// Evaluates a condition into a result element with type="Boolean". "exists" first resolves
		/// its child path relative to parentCol and, if that fails, again without it; a
		/// ResolveException counts as false. "not" evaluates its single child and negates it.
		/// </summary>
		private static XmlElement EvaluateXml( ICollection parentCol, XmlElement sourceElement, string rootPath, Dictionary<string, IENObject> dictionary ) 
		{
			XmlElement resultNode = sourceElement.OwnerDocument.CreateElement( "result" );
			bool result;
			switch ( sourceElement.Name ) 
			{
				case "exists":
                    resultNode.SetAttribute("type", "Boolean");
					try 
					{
						IENObject r = parentCol.Connection.Resolve( (XmlElement) sourceElement.SelectSingleNode( "*" ), parentCol );
						result = (r != null);
					} 
					catch ( ResolveException ) 
					{
						result = false;
					}
					break;
				case "not":
                    resultNode.SetAttribute("type", "Boolean");
					resultNode.InnerText = (!ImportFileController.GetBooleanValue(ImportFileController.EvaluateXml( parentCol, (XmlElement) sourceElement.SelectSingleNode( "*" ), rootPath, dictionary ))).ToString();
                    return resultNode;
				case "null":
					return null;
				default:
					throw new InvalidOperationException(string.Format("the operator \"{0}\" is not recognized", sourceElement.Name));
			}
			if (!result) 
			{
				try 
				{
					// Second attempt: the path is resolved without parentCol as context.
					IENObject r = parentCol.Connection.Resolve( (XmlElement) sourceElement.SelectSingleNode( "*" ) );
					result = (r != null);
				} 
				catch ( ResolveException ) 
				{
					result = false;
				}
			}
            resultNode.InnerText = XmlConvert.ToString(result);
			return resultNode;
		}

		/// <summary>
		/// Only results typed Boolean are accepted; any other result throws instead of being
		/// treated as false.
		/// </summary>
		private static bool GetBooleanValue( XmlElement resultNode ) 
		{
			if ( resultNode.GetAttribute( "type" ) == "Boolean" ) 
			{
				return ENXmlConvert.ToBoolean( resultNode.InnerText );
			} 
			else 
			{
				throw new InvalidOperationException( "the result type is not a Boolean value" );
			}
		}

		/// <summary>
		/// Removes every input element below rootNode, at any depth. A named input first shows a
		/// dialog and writes prefix + entered value + suffix into the attribute of that name on the
		/// input's parent. For example, name="value" prefix="A-" with 7 entered sets value="A-7".
		/// Cancel aborts the whole import with OperationCanceledException.
		/// </summary>
		private static void ParameterizeArguments( XmlElement rootNode ) 
		{
			var nl = new List<XmlElement>();
			// The matches are copied into a list first, so nodes are not removed while the query
			// result is being enumerated.
			foreach ( XmlElement x in rootNode.SelectNodes( ".//input" ) ) nl.Add( x );
  
			foreach ( XmlElement n in nl ) 
			{
				var p = (XmlElement) n.ParentNode;
				if ( n.HasAttribute( "name" ) ) 
				{
					var f = new frmParameterizeArgument();
					f.Initialize(n.GetAttribute( "title" ), n.GetAttribute( "prompt" ), n.GetAttribute( "default" ));
					if ( f.ShowDialog() == DialogResult.Cancel ) 
					{
						throw new OperationCanceledException();
					}
					p.SetAttribute( n.GetAttribute( "name" ), n.GetAttribute( "prefix" ) + f.NewValue + n.GetAttribute( "suffix" ) );
				}
				p.RemoveChild( n );
			}
			
		}	

		/// <summary>
		/// Runs batch children in document order. Unlike DoCommands, an unknown element name here
		/// throws.
		/// </summary>
		private static void ImportBatch( ICollection parentCol, XmlNodeList commandList, string rootPath, Dictionary<string, IENObject> dictionary ) 
		{
			foreach ( XmlElement commandNode in commandList ) 
			{
				switch ( commandNode.Name ) 
				{
					case "import":
						ImportCollectionFile( parentCol, commandNode, rootPath, dictionary );
						break;
					case "command":
						ParameterizeArguments( commandNode );
                        ((ENCConnection)parentCol.Connection).DoCommands(commandNode.SelectNodes("*"));
						break;
					case "log":
						((ENCConnection)parentCol.Connection).WriteLogStream(commandNode.InnerText);
						break;
					case "alert":
						((ENCConnection)parentCol.Connection).ShowStatus(commandNode.InnerText);
						break;
					// After RefreshData, parentCol is looked up again by its key so later commands
					// in this batch use the refreshed collection. The stored variables are
					// dropped, so they cannot be read after the refresh. Both tier flags default
					// to true when their attribute is absent.
					case "refresh":
						ENCConnection connection = (ENCConnection) parentCol.Connection;
                        dictionary.Clear();
                        Key colKey = parentCol.Key;
                        bool clientTier;
						if (!commandNode.HasAttribute("clientTier"))
                        {
                            clientTier = true;
                        }
                        else
                        {
                            clientTier = ENXmlConvert.ToBoolean(commandNode.GetAttribute("clientTier"));
                        }
                        bool businessTier;
                        if (!commandNode.HasAttribute("businessTier"))
                        {
                            businessTier = true;
                        }
                        else
                        {
                            businessTier = ENXmlConvert.ToBoolean(commandNode.GetAttribute("businessTier"));
                        }
						connection.RefreshData(clientTier, businessTier);
                        parentCol = connection.Collections[colKey];
						break;
					case "if":
						ImportIf( parentCol, commandNode, rootPath, dictionary );
						break;
					default:
						throw new FrameworkException( "the node \"" + commandNode.Name + "\" is not recognized within a batch node" );
				}
			}
		}

        /// <summary>
        /// The target's text, when present, names a stored variable that must exist. When the text
        /// is empty, its first child is a path: collection-type and section-type paths resolve
        /// without context, and any other path resolves relative to parentCol. A reference is
        /// replaced by its target, and with no target element parentCol is used.
        /// </summary>
        private static void ImportCollectionFile(ICollection parentCol, XmlElement srcNode, string rootPath, Dictionary<string, IENObject> dictionary)
        {
            ICollection targetCollection;
		    XmlElement targetNode = (XmlElement)srcNode.SelectSingleNode("target");
            IENObject result;
            if (targetNode != null)
            {
                if (targetNode.InnerText.Length > 0)
                {
                    if (dictionary.ContainsKey(targetNode.InnerText))
                    {
                        result = dictionary[targetNode.InnerText];
                    }
                    else
                    {
                        throw new FrameworkException("the variable \"" + targetNode.InnerText + "\" is not defined");
                    }
                }
                else
                {
                    if (targetNode.FirstChild.Name == "collectionType" || targetNode.FirstChild.Name == "sectionType")
                    {
                        result = ((ENCConnection)parentCol.Connection).Resolve((XmlElement)targetNode.FirstChild);
                    }
                    else
                    {
                        result = ((ENCConnection)parentCol.Connection).Resolve((XmlElement)targetNode.FirstChild, parentCol);
                    }
                }
                if (result is IReference)
                {
                    targetCollection = ((IReference)result).Target;
                }
                else
                {
                    targetCollection = (ICollection)result;
                }
            }
            else
            {
                targetCollection = parentCol;
            }
            XmlNode sourceNode = srcNode.SelectSingleNode("source");
            if (sourceNode == null)
            {
                throw new FrameworkException("the source node for an import command was not specified");
            }
            FileInfo sourceFile;
            // A path containing ":\" is taken as absolute. Anything else is a search pattern
            // within rootPath, and the first file returned is used.
            if (sourceNode.InnerText.Contains(":\\"))
            {
                sourceFile = new FileInfo(sourceNode.InnerText);
            }
            else
            {
                if (new DirectoryInfo(rootPath).GetFiles(sourceNode.InnerText).Length == 0)
                {
                    throw new FileNotFoundException(string.Format("the file \"{0}\" can not be found within {1}", sourceNode.InnerText, rootPath));
                }
                sourceFile = new DirectoryInfo(rootPath).GetFiles(sourceNode.InnerText)[0];
            }
            XmlDocument importDocument = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            importDocument.XmlResolver = null;
            importDocument.Load(sourceFile.FullName);
            // The nested file's own directory becomes rootPath for any relative sources it names.
            IENObject newObject = ImportFileController.DoCommands(targetCollection, importDocument.DocumentElement, sourceFile.DirectoryName, dictionary);
            if (newObject != null)
            {
                // A "return" name overwrites any earlier variable of the same name.
                XmlElement importResult = (XmlElement)srcNode.SelectSingleNode("return");
                if (importResult != null)
                {
                    if (dictionary.ContainsKey(importResult.InnerText))
                    {
                        dictionary.Remove(importResult.InnerText);
                    }
                    dictionary.Add(importResult.InnerText, newObject);
                }
            }
        }

		/// <summary>
		/// Children alternate condition and action, and the first true condition runs its action.
		/// An odd trailing child is the else branch. For example, with [exists, A, not, B, C], when
		/// both conditions are false the loop ends with i = 4 &lt; 5, so C runs. With four
		/// children, i ends at 4 and nothing runs.
		/// </summary>
		private static IENObject ImportIf( ICollection parentCol, XmlElement sourceElement, string rootPath, Dictionary<string, IENObject> dictionary ) 
		{
            XmlNodeList nl = sourceElement.SelectNodes("*");
			int i = 0;
			for ( ; i < nl.Count - 1; i += 2 ) 
			{
				XmlElement result = ImportFileController.EvaluateXml( parentCol, (XmlElement) nl[i], rootPath, dictionary );
				if ( ImportFileController.GetBooleanValue( result ) ) 
				{
					return ImportFileController.DoCommands( parentCol, (XmlElement) nl[i+1], rootPath, dictionary );
				}
			}
			if ( i < nl.Count ) 
			{
				return ImportFileController.DoCommands( parentCol, (XmlElement) nl[nl.Count - 1], rootPath, dictionary );
			}
			return null;
		}

		internal static IENObject DoCommands( ICollection parentCol, XmlElement collectionNode, string rootPath, Dictionary<string, IENObject> dictionary ) 
		{
			string name = NonNull.NonNullString(collectionNode.GetAttribute("name"));
			switch ( collectionNode.Name ) 
			{
                case "command":
                    ParameterizeArguments(collectionNode);
                    ((ENCConnection)parentCol.Connection).DoCommands(collectionNode.SelectNodes("*"));
                    break;
                case "batch":
                    ImportBatch(parentCol, collectionNode.SelectNodes("*"), rootPath, dictionary);
		            break;
                case "import":
                    ImportCollectionFile(parentCol, collectionNode, rootPath, dictionary);
                    break;
                // The collectionType child is required. If it carries a name, that name must equal
                // the collection's name. Under a collection type, only relationships are imported
                // and null is returned; otherwise a new collection type is added for the logged-in
                // user.
                case "collectionTypeCollection":
		            XmlElement ctNode = (XmlElement) collectionNode.SelectSingleNode( "collectionType" );
		            if ( ctNode == null ) 
		            {
		                throw new FrameworkException( "the collection type is not specified" );
		            }
		            string ctName = NonNull.NonNullString(ctNode.GetAttribute( "name" ));
		            if ( ctName.Length > 0 && name != ctName ) 
		            {
		                throw new FrameworkException( "while importing, the collection type \"" + ctName + "\" does not exist and the name of the collection is not the same as the name of the collection type" );
		            }
		            if ( parentCol is ICollectionType ) 
		            {
						((ENCCollectionType) parentCol).ImportRelationships(collectionNode);
		            }
		            else 
		            {
		                return ((ENCCollection) parentCol).AddCollectionType(((ENCConnection) parentCol.Connection).LoggedInUserKey, name, collectionNode);
					}
		            break;
		        // Section-type nodes are handled first. Ordinary collections need a collectionType
		        // child whose name picks the type, and isTemplate defaults to false.
		        case "collection":
                    if (IsSectionTypeCollectionNode(collectionNode)) { 
                        return ((ENCCollection)parentCol).AddSectionType(((ENCConnection)parentCol.Connection).LoggedInUserKey, name, collectionNode);
                    }
                    // get the collection type
                    XmlElement ctNode2 = (XmlElement) collectionNode.SelectSingleNode("collectionType");
		            if ( ctNode2 == null ) 
		            {
		                throw new FrameworkException( "the collection type is not specified" );
		            }
		            string ctName2 = NonNull.NonNullString(ctNode2.GetAttribute( "name" ));
					ICollectionType ct = parentCol.Connection.CollectionTypes[ctName2];
					bool isTemplate;
					if (!collectionNode.HasAttribute("isTemplate"))
					{
						isTemplate = false;
					}
					else
					{
						isTemplate = ENXmlConvert.ToBoolean(collectionNode.GetAttribute("isTemplate"));
					}
					ICollection result = ((ENCCollection)parentCol).AddCollection((ENCCollectionType)ct, isTemplate, true, parentCol.Connection.LoggedInUserKey, name, collectionNode);
					return result;
				case "if":
                    return ImportIf(parentCol, collectionNode, rootPath, dictionary);
				case "null":
					return null;
				// Unrecognised names are ignored here and yield null.
				default:
					break;
			}
			return null;
		}

        /// <summary>
        /// Loads the file, then either runs a "script" root through Controller or runs DoCommands
        /// with the file's directory and a fresh variable dictionary. The imported-file event is
        /// raised only when no exception escapes.
        /// </summary>
        public static void ImportFile(ICollection collection, string fileName)
        {
            collection.Connection.WriteLogStream("Import File: " + fileName);
            XmlDocument d = new XmlDocument();
            d.XmlResolver = null;
            var dictionary = new Dictionary<string, IENObject>();
            d.Load(fileName);
            if (d.DocumentElement.Name == "script")
            {
                Controller appController = new Controller( fileName);
                appController.ExecuteNext();
                appController.OnApplicationRunning();
                Application.DoEvents();
            }
            else
            {
                ImportFileController.DoCommands(collection, d.DocumentElement, new FileInfo(fileName).DirectoryName, dictionary);
            }

            ((ENCConnection)collection.Connection).OnCollectionImportedFile(new CollectionEventArgs(collection));
        }	
    }
}
