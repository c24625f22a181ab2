namespace ZendaTec;
