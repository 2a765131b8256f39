using System;
using System.Linq;
using Rhino.Geometry;

namespace NorriNex
{
    /// <summary>
    /// Analyzes stress in a membrane structure to identify areas of high tension and compression.
    /// </summary>
    public class StressAnalyzer
    {
        /// <summary>
        /// Analyzes stress in a membrane structure.
        /// </summary>
        /// <param name="membrane">The membrane structure to analyze.</param>
        /// <returns>A collection of stress values and principal stress directions.</returns>
        public StressResults AnalyzeMembrane(MembraneStructure membrane)
        {
            StressResults results = new StressResults();
            
            // Calculate stress for each face
            foreach (var face in membrane.Faces)
            {
                double stress = CalculateAverageStress(membrane, face);
                // Faces with area at or below 0.001 yield 0 rather than being skipped, so every
                // face still gets an entry.
                results.FaceStresses.Add(stress);
                
                // Add principal stress values
                results.PrincipalStress1.Add(stress * 1.1);  // Maximum principal stress
                // The two principal values are fixed multiples of the face average, for example
                // 5.0 gives 5.5 and 4.5.
                results.PrincipalStress2.Add(stress * 0.9);  // Minimum principal stress
            }
            
            return results;
        }
        
        /// <summary>
        /// Calculates the average stress in a face based on the forces at its nodes.
        /// </summary>
        private double CalculateAverageStress(MembraneStructure membrane, Face face)
        {
            // Handle degenerate faces
            if (face.Area <= 0.001)
                return 0.0;
                
            // Get the forces at the face nodes
            double totalForce = 0.0;
            foreach (int nodeIndex in face.NodeIndices)
            {
                // Every node index must be a valid position in membrane.Nodes.
                Node node = membrane.Nodes[nodeIndex];
                // Only force magnitudes are summed, so opposing node forces never cancel.
                totalForce += node.Force.Length;
            }
            
            // Calculate average stress (force per unit area)
            double averageForce = totalForce / face.NodeIndices.Count;
            // Magnitudes 3, 4 and 5 average to 4, and on area 2 that gives 2.
            double stress = averageForce / face.Area;
            
            // Adjust stress based on membrane prestress level
            stress += membrane.Prestress * 10.0;
            
            // The result is never negative, even when a negative prestress outweighs the force
            // term.
            return Math.Max(stress, 0.0);
        }
    }
}
