/*
 * Static helpers that create, store, find and list view definitions in the shared
 * ConfigDoc.Instance XML document. Each query matches a View element under Views that has an
 * OWNERS/OWNER child whose Name equals the connection tag, optionally also filtered by the View's
 * own Name; the trailing /../.. climbs from that OWNER back up to the View. Names and tags go
 * through LookupInfo.XPathLiteral before being placed in the expression.
 */
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using DbView;
using DbView.Resources;
using DbViewDriver;

namespace DbView
{
    public class ViewDefinitionManager
    {
        /// <summary>
        /// Creates a View element belonging to the config document but not yet attached to it;
        /// AddOrReplace is what inserts it under Views.
        /// </summary>
        public static ViewDefinition makeNewViewDefinition()
        {

            XmlNode viewNode = ConfigDoc.Instance.CreateElement( "View" );
            return new ViewDefinition( ConfigDoc.Instance, viewNode );
        }

        public static ViewDefinition makeNewViewDefinition(  DataTable dt )
        {
            ViewDefinition vd = makeNewViewDefinition();
            vd.ConfigureFromTable( dt );
            return vd;
        }

        public static ViewDefinition makeNewViewDefinition( XmlNode node )
        {
            return new ViewDefinition( ConfigDoc.Instance, node );

        }

        /// <summary>
        /// Makes the view owned by the connection tag, then puts it in place of any View with the
        /// same name already owned by that tag, or appends it.
        /// </summary>
        public static void AddOrReplace( ViewDefinition viewDef, string connectionTag )
        {
            string fmt = "//{0}/{1}[@Name={2}]/OWNERS/OWNER[@Name={3}]/../.." ;
            string xp = string.Format( fmt, "Views", "View", LookupInfo.XPathLiteral( viewDef.Name ), LookupInfo.XPathLiteral( connectionTag ) ) ;

            // The owner is set before the search so that a node already attached to the document
            // now matches the query and is found as itself, ending the call early.
            viewDef.SetOwner( connectionTag, true ) ;

            XmlNode existing = ConfigDoc.Instance.SelectSingleNode( xp );

            if ( existing == viewDef.Node )
                return;

            if ( existing != null )
            {
                // Inserting before the old node keeps the replacement at the old node's position;
                // only then is the old record removed.
                ConfigDoc.Instance.Views.InsertBefore( viewDef.Node,  existing ) ;
                ConfigDoc.Instance.RemoveRecord( existing );
            }
            else
                ConfigDoc.Instance.Views.AppendChild( viewDef.Node );
        }

        public static void Remove( ViewDefinition viewDef )
        {
            ConfigDoc.Instance.RemoveChild( viewDef.Node );
        }

        /// <summary>
        /// Returns null when no View with that name is owned by the tag; otherwise wraps the first
        /// match in document order.
        /// </summary>
        public static ViewDefinition FindView(  string nameKey,  string connectionTag )
        {
            string fmt = "//{0}/{1}[@Name={2}]/OWNERS/OWNER[@Name={3}]/../.." ;
            string xp = string.Format( fmt,  "Views", "View", LookupInfo.XPathLiteral( nameKey ), LookupInfo.XPathLiteral( connectionTag ) ) ;

            XmlNode root = ConfigDoc.Instance.SelectSingleNode( xp );
            if ( root == null )
                return null ;

            return makeNewViewDefinition( root ) ;
        }

        public static List<string> FindViewListForConnection( string connectionTag )
        {
            List<string> viewList = new List<string>( );

            string fmt = "//{0}/{1}/OWNERS/OWNER[@Name={2}]/../..";
            string xp = string.Format( fmt, "Views", "View", LookupInfo.XPathLiteral( connectionTag ) );

            XmlNodeList nodeList = ConfigDoc.Instance.SelectNodes( xp );

            foreach ( XmlNode node in nodeList )
            {
                // Reads the Name attribute of each matched View in document order; the query
                // itself does not require that attribute.
                viewList.Add( node.Attributes[ "Name" ].Value ) ;
            }
            return viewList;
        }

        public static List<string> FindSavedViewListForConnection( string connectionTag )
        {
            List<string> viewList = new List<string>( );

            // Same as FindViewListForConnection, but skips any View that carries a Temp attribute,
            // whatever its value.
            string fmt = "//{0}/{1}[not(@Temp)]/OWNERS/OWNER[@Name={2}]/../..";
            string xp = string.Format( fmt, "Views", "View", LookupInfo.XPathLiteral( connectionTag ) );

            XmlNodeList nodeList = ConfigDoc.Instance.SelectNodes( xp );

            foreach ( XmlNode node in nodeList )
            {
                viewList.Add( node.Attributes[ "Name" ].Value );
            }
            return viewList;
        }
    }
}
