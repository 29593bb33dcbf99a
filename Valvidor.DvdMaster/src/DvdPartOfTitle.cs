using System.Collections.Generic;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// A part of title is a list of programs taken from a single program chain.
    /// </summary>
    public class DvdPartOfTitle
    {
        #region class members

        /// <summary>
        /// Stored by reference to the chain passed in, and null is not rejected.
        /// </summary>
        private DvdProgramChain m_program_chain;
        private IList<DvdProgram> m_programs;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes a part of title for the specified program chain.
        /// </summary>
        /// <param name="chain">the program chain this part of title is in</param>
        public DvdPartOfTitle(DvdProgramChain chain)
        {
            m_program_chain = chain;
            // Starts out empty; nothing fills it.
            m_programs = new List<DvdProgram>();
        } // DvdPartOfTitle(chain)

        #endregion

    } // class DvdPartOfTitle

} // namespace Valvidor.DvdMaster
