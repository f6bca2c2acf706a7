/*
 * Names the five game levels, in declared order from Aprendiz to GP.
 */
namespace Xadrez;
public enum Level { Aprendiz, Básico, Intermediário, Hard, GP }
