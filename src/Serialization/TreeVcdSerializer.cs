/*
 * Serializes a tree to VCD by handing the nav to a new TreeVcdWriter over the output stream;
 * deserializing from VCD always throws NotSupportedException.
 */
using System;
using System.IO;
using Intel.DAL.Common.DataTree.Serialization.Vcd;

namespace Intel.DAL.Common.DataTree.Serialization
{
    internal class TreeVcdSerializer : TreeSerializer
    {
        public override void Serialize(TreeNav nav, Stream output)
        {         
            var writer = new TreeVcdWriter(output);
            writer.Write(nav);		    
        }

        public override TreeNav Deserialize(Stream input)
        {
            throw new NotSupportedException(); 
        }
    }
}
