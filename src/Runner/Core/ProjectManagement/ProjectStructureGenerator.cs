/*
 * Builds a tree of ProjectStructure nodes from a suite's tests. Each test becomes a chain of
 * parent nodes taken from its namespace, ending in a Test node whose children are its TestCase
 * nodes. Create builds that chain for each test and merges it into one list of top-level nodes,
 * walking down from the top and reusing any node whose name already exists at that level. Nodes
 * match by name alone, so two nodes of different types but the same name at one level merge.
 * ProjectStructure.Equals compares two such trees node by node, in child order.
 */
using Runner.Core.Suites;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Runner.Core.ProjectManagement
{
    public class ProjectStructure
    {
        public ProjectStructureType Type { get; set; }
        public string Name { get; set; }
        public List<ProjectStructure> Children { get; set; }

        /// <summary>
        /// Two trees are equal when names, types and children match pairwise in order; a null child
        /// list equals only another null list, so a node with an empty list differs from one with
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ProjectStructure;
            if (other == null)
                return false;

            if (this.Name != other.Name)
                return false;

            if (this.Type != other.Type)
                return false;

            if (this.Children == null && other.Children == null)
                return true;

            if (this.Children != null && other.Children == null || this.Children == null && other.Children != null)
                return false;

            if (this.Children.Count != other.Children.Count)
                return false;

            for (int i = 0; i < this.Children.Count; i++)
            {
                if (!this.Children[i].Equals(other.Children[i]))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class ProjectStructureGenerator : IProjectStructureGenerator
    {
        #region IProjectStructureGenerator Members

        /// <summary>
        /// Returns the first top-level node, so all tests are expected to share one project root.
        /// Tests whose namespace has no separator produce a Test node at the top level instead; a
        /// suite with no tests gives the project node.
        /// </summary>
        public ProjectStructure Create(TestSuite suite)
        {
            if (suite == null)
                throw new ArgumentException("suite passed null.");

            // Top-level nodes across all tests; the first test's chain list itself becomes this
            // list, and later chains are merged into it.
            List<ProjectStructure> structureFromTopLevel = new List<ProjectStructure>();

            if (suite.Tests != null && suite.Tests.Length > 0)
            {
                foreach (var test in suite.Tests)
                {
                    var testLevelNode = new ProjectStructure();
                    testLevelNode.Type = ProjectStructureType.Test;
                    testLevelNode.Name = Path.GetFileName(test.TestFullName);
                    // An empty list, not null, when the test has no cases.
                    testLevelNode.Children = CreateTestCaseNodes(test);

                    List<ProjectStructure> testStructure = new List<ProjectStructure>();
                    testStructure.Add(testLevelNode);

                    // After this call the list holds one root: the outermost namespace segment, or
                    // the Test node itself when the namespace has no separator.
                    testStructure = CreateTestParentNodes(test, testStructure);

                    structureFromTopLevel = AppendTestStructureToExistingProjectStructure(structureFromTopLevel, testStructure);
                }
            }
            else
            {
                return new ProjectStructure() { Name = suite.ProjectName, Type = ProjectStructureType.Project };
            }

            return structureFromTopLevel[0];
        }

        /// <summary>
        /// Merges a chain with one node per level into the existing top-level list. At each level
        /// the loop looks for a node with the chain node's name. On a miss, the chain node and
        /// everything under it are added there. On a hit, it steps into the matched node's children
        /// and the chain node's first child. Example: with P, V, test_a.c already present, the
        /// chain P, V, test_b.c matches P and V, then adds test_b.c with its cases under V.
        /// </summary>
        private static List<ProjectStructure> AppendTestStructureToExistingProjectStructure(List<ProjectStructure> existingStructureFromTopLevel, List<ProjectStructure> testStructure)
        {
            if (existingStructureFromTopLevel.Count == 0)
                existingStructureFromTopLevel = testStructure;
            else
            {
                //go find a match.
                var children = existingStructureFromTopLevel;
                var testNode = testStructure[0];

                while (true)
                {
                    var matchedNode = FindMatch(children, testNode);
                    if (matchedNode == null)
                    {
                        children.Add(testNode);
                        break;
                    }
                    else
                    {
                        children = matchedNode.Children;
                        // A chain that matches down to its last node is already in the structure.
                        if (testNode.Children == null || testNode.Children.Count == 0)
                            break;
                        testNode = testNode.Children[0];
                    }
                }
            }
            return existingStructureFromTopLevel;
        }

        /// <summary>
        /// Returns the first child whose name equals the node's name, ignoring type; null when none
        /// does.
        /// </summary>
        private static ProjectStructure FindMatch(List<ProjectStructure> children, ProjectStructure testNode)
        {
            foreach (var child in children)
            {
                if (child.Name == testNode.Name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps the Test node list in one parent per namespace segment, innermost first. The file
        /// name of TestFullName is cut off the end of NameSpace, so NameSpace is expected to end
        /// with it. Example: segments A, B, C give C (Namespace) holding the test at i=3, B
        /// (Variant) at i=2 and A (Project) at i=1, and the returned list holds only A. Four or
        /// more segments put Namespace nodes between the Variant and the Test.
        /// </summary>
        private static List<ProjectStructure> CreateTestParentNodes(Test test, List<ProjectStructure> testStructure)
        {
            //Each level should have its parent chained to it.
            if (test.NameSpace.Contains(Test.NameSpaceSeperator))
            {

                string fileName = Path.GetFileName(test.TestFullName);
                string innerNamespace = test.NameSpace;
                innerNamespace = innerNamespace.Substring(0, innerNamespace.Length - fileName.Length).Trim(Test.NameSpaceSeperator);

                string[] namespaces =
                    innerNamespace.Split(Test.NameSpaceSeperator);

                for (int i = namespaces.Length; i > 0; i--)
                {
                    var structure = new ProjectStructure();

                    if (i == 1)
                        structure.Type = ProjectStructureType.Project;
                    else if (i == 2)
                        structure.Type = ProjectStructureType.Variant;
                    else
                        structure.Type = ProjectStructureType.Namespace;

                    structure.Name = namespaces[i - 1];
                    structure.Children = testStructure;

                    testStructure = new List<ProjectStructure>();
                    testStructure.Add(structure);
                }
            }
            return testStructure;
        }

        /// <summary>
        /// One TestCase leaf per case name, in the test's order; a null TestCases gives an empty
        /// list.
        /// </summary>
        private static List<ProjectStructure> CreateTestCaseNodes(Test test)
        {
            List<ProjectStructure> testCaseStructure = new List<ProjectStructure>();

            if (test.TestCases != null)
                foreach (var item in test.TestCases)
                {
                    var testCase = new ProjectStructure();
                    testCase.Type = ProjectStructureType.TestCase;
                    testCase.Name = item;
                    testCaseStructure.Add(testCase);
                }
            return testCaseStructure;
        }

        #endregion
    }
}
